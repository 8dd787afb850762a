/*
 * Runs each hub job through the library's public members against the local hub that HubHelpers
 * starts: discovery, connecting over wired Ethernet, WiFi and serial, motion, settings, actions,
 * WiFi and IP setup, and recovery from a lost link. Most tests change something, then disconnect
 * and reconnect so that HubRev3 rereads the hub's config, and then assert on what came back.
 * Values that arrive later are waited for with Until rather than read once. Tests that alter
 * StandIn's shared state restore it in a finally block.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using Jalrobex.FocusLynx;
using TorriTor;
using Xunit;
using static FocusLynx.Tests.HubHelpers;

namespace FocusLynx.Tests
{
    /// <summary>
    /// The hub jobs, each through the library's public members against the hub stand-in.
    /// </summary>
    public class HubJobTests
    {
        [Fact]
        public void DiscoveryListsTheStandInAsWiredAndWiFiHub()
        {
            // Touching StandIn starts the hub before the search, so it is there to answer.
            _ = StandIn;
            var hub = new HubRev3();
            NetworkDiscovery.Search();

            // The same address must show up in both the Ethernet and the WiFi lists, which the
            // discovery answers fill in after Search returns.
            Until(() => hub.AvailibleEthernetIPs.Contains(Address) && hub.AvailibleWiFiIPs.Contains(Address), "the discovery answers");
        }

        [Theory]
        [InlineData(ConnectionMethods.WiredEthernet)]
        [InlineData(ConnectionMethods.WiFi)]
        [InlineData(ConnectionMethods.Serial)]
        public void ConnectReadsConfigAndStatusThenDisconnects(ConnectionMethods method)
        {
            string port = null;
            // Only the serial case needs a bridge; its port name becomes the hub's COM port.
            var bridge = method == ConnectionMethods.Serial ? SerialBridge(out port) : null;
            try
            {
                var hub = ConnectedHub(method, port);

                // After connecting, both config and status are loaded: Focuser2's MaxStep, a
                // position in range, the temperature plus offset, and the firmware version.
                Assert.True(hub.IsHubConnected);
                Assert.True(hub.Focuser1.Connected);
                Assert.False(string.IsNullOrEmpty(hub.Focuser1.Nickname));
                Assert.Equal(125000, hub.Focuser2.MaxStep);
                Assert.InRange(hub.Focuser1.Position, 0, 125000);
                Assert.Equal(20.5 + hub.Focuser1.TemperatureOffset, hub.Focuser1.Temperature, 3);
                Assert.Equal("2.7.0", hub.Focuser1.FirmwareVersion);
                Assert.Equal(Controllers.FocusLynx, hub.HubController.Controller);

                hub.DisconnectHub();
                Assert.False(hub.IsHubConnected);
                Assert.Equal("0.0.0", hub.Focuser1.FirmwareVersion);
            }
            finally
            {
                bridge?.Kill();
            }
        }

        [Fact]
        public void MoveHaltHomeCenterAndSync()
        {
            var hub = ConnectedHub();
            var focuser = hub.Focuser1;
            // Syncing to 0 first gives the move a known starting position.
            focuser.Sync(0);

            focuser.Move(100000);
            // IsMoving is true as soon as Move returns, before any change of position is seen.
            Assert.True(focuser.IsMoving);
            Until(() => focuser.Position > 0, "the focuser on its way");
            focuser.Halt();
            Until(() => !focuser.IsMoving, "the halt");
            var halted = focuser.Position;
            // The halt must land strictly between start and target, and 300 ms later the position
            // must not have changed.
            Assert.InRange(halted, 1, 99999);
            Thread.Sleep(300);
            Assert.Equal(halted, focuser.Position);

            focuser.Move(halted + 1000);
            Until(() => !focuser.IsMoving && focuser.Position == halted + 1000, "the move");

            focuser.Home();
            Until(() => !focuser.IsMoving && focuser.IsHomed && focuser.Position == 0, "the home position");

            focuser.Center();
            // Center goes to MaxPosition / 2 in integer steps, 62500 for a MaxPosition of 125000;
            // it gets 20 s because it can cross much of the range.
            Until(() => !focuser.IsMoving && focuser.Position == focuser.MaxPosition / 2, "the move to the center", 20);

            focuser.Sync(1234);
            Until(() => focuser.Position == 1234, "the synced position");
            hub.DisconnectHub();
        }

        [Fact]
        public void FocuserSettingsAreReadBackFromTheHub()
        {
            var hub = ConnectedHub();
            var focuser = hub.Focuser2;
            // Writes a full set of Focuser2 settings, then reconnects so that each value below is
            // read back from the hub rather than from memory.
            focuser.Nickname = "Guide Scope";
            focuser.DeviceType = "FB";
            focuser.BacklashCompEnabled = !focuser.BacklashCompEnabled;
            var backlashEnabled = !focuser.BacklashCompEnabled;
            focuser.BacklashCompSteps = 120;
            focuser.SetMaxStep(90000);
            focuser.StepSize = 1.5;
            focuser.Reverse = true;
            focuser.TempComp = true;
            focuser.SetTempCompMode('D');
            focuser.SetTempCoeff('D', -120);
            focuser.SetTempCompIntercept('D', 31000);
            focuser.TempCompAtStart = true;
            focuser.SetTempCoeffName('D', "Winter");
            focuser.TemperatureOffset = -1.5;
            // Alternates between 30 and 31 so the brightness always differs from what the hub
            // held.
            hub.SetLEDBrightness(hub.LedBrightness == 30 ? 31 : 30);
            var brightness = hub.LedBrightness;

            hub.DisconnectHub();
            hub.ConnectHub();

            Assert.Equal("Guide Scope", focuser.Nickname);
            Assert.Equal("FB", focuser.DeviceType);
            Assert.Equal(backlashEnabled, focuser.BacklashCompEnabled);
            Assert.Equal(120u, focuser.BacklashCompSteps);
            Assert.Equal(90000, focuser.MaxStep);
            Assert.Equal(1.5, focuser.StepSize, 3);
            // Reverse is waited for rather than asserted once, so it may arrive after the
            // reconnect returns.
            Until(() => focuser.Reverse, "the reverse flag");
            Assert.True(focuser.TempComp);
            Assert.Equal('D', focuser.TempCompMode);
            Assert.Equal(-120, focuser.GetTempCoeffValue('D'));
            Assert.Equal(31000, focuser.GetTempCompIntercept('D'));
            Assert.True(focuser.TempCompAtStart);
            Assert.Equal("Winter", focuser.GetTempCoeffName('D'));
            // The offset of -1.5 applied to the 20.5 reading gives 19.0.
            Assert.Equal(19.0, focuser.Temperature, 3);
            Assert.Equal(brightness, hub.LedBrightness);

            // ResetDefaults returns Focuser2 to the values asserted after the next reconnect, with
            // Reverse again arriving later.
            focuser.ResetDefaults();
            hub.DisconnectHub();
            hub.ConnectHub();

            Assert.Equal("Focuser 2", focuser.Nickname);
            Assert.Equal("FA", focuser.DeviceType);
            Assert.Equal(125000, focuser.MaxStep);
            Assert.False(focuser.TempComp);
            Assert.Equal(86, focuser.GetTempCoeffValue('D'));
            Assert.Equal(0, focuser.GetTempCompIntercept('D'));
            Assert.Equal("Mode D", focuser.GetTempCoeffName('D'));
            Assert.Equal(0, focuser.TemperatureOffset);
            Until(() => !focuser.Reverse, "the reverse flag");
            hub.DisconnectHub();
        }

        [Fact]
        public void ActionsReachTheSettings()
        {
            var hub = ConnectedHub();
            var focuser = hub.Focuser1;

            // Get actions answer with strings: True for booleans, the version, the link name and
            // the address.
            Assert.Equal("True", focuser.Action("GetHubConnected", ""));
            Assert.Equal("2.7.0", focuser.Action("GetFirmwareVersion", ""));
            Assert.Equal("WiredEthernet", focuser.Action("GetConnectionType", ""));
            Assert.Equal(Address, focuser.Action("GetIPAddress", ""));
            Assert.Equal("True", focuser.Action("GetWiFiAttachedState", ""));
            Assert.Equal("2.2.0", focuser.Action("GetWiFiFirmware", ""));
            Assert.Equal("FocusLynx", focuser.Action("GetControllerID", ""));

            focuser.Action("SetTempCoeffValue", "A|86");
            focuser.Action("SetTempCoeffName", "A|Summer");
            focuser.Action("SetTempCompIntercept", "A|-1500");
            focuser.Action("SetTempCompMode", "B");
            // Only OB is kept from OBxyz, as the later GetDeviceType shows.
            focuser.Action("SetDeviceType", "OBxyz");
            focuser.Action("SetBacklashCompSteps", "25");
            focuser.Action("SetTempOffset", "0.5");
            focuser.Action("SetTempCompAtStart", "false");
            focuser.Action("SetTempComp", "False");
            focuser.Action("SetMaxStep", "110000");
            focuser.Action("SyncPosition", "2000");
            hub.DisconnectHub();
            // After the reconnect, each Set action's value is read back through the matching Get
            // action or property.
            hub.ConnectHub();

            Assert.Equal("86", focuser.Action("GetTempCoeffValue", "A"));
            Assert.Equal("Summer", focuser.Action("GetTempCoeffName", "A"));
            Assert.Equal("-1500", focuser.Action("GetTempCompIntercept", "A"));
            Assert.Equal("B", focuser.Action("GetSelectedTempCompMode", ""));
            Assert.Equal("OB", focuser.Action("GetDeviceType", ""));
            Assert.Equal("25", focuser.Action("GetBacklashCompSteps", ""));
            Assert.Equal("0.5", focuser.Action("GetTempOffset", ""));
            Assert.Equal("False", focuser.Action("GetTempCompAtStart", ""));
            Assert.Equal("False", focuser.Action("GetTempComp", ""));
            Assert.Equal(110000, focuser.MaxStep);
            Assert.Equal(2000, focuser.Position);
            Assert.Equal("True", focuser.Action("GetCanHome", ""));

            // ForceHubDisconnect drops the link; connection type and COM port can then be changed
            // and read back.
            focuser.Action("ForceHubDisconnect", "");
            Assert.Equal("False", focuser.Action("GetHubConnected", ""));
            focuser.Action("SetConnectionType", "Serial");
            focuser.Action("SetCOMPortName", "/dev/ttyFL9");
            Assert.Equal("Serial", focuser.Action("GetConnectionType", ""));
            Assert.Equal("/dev/ttyFL9", focuser.Action("GetCOMPortName", ""));
            // COM is not a valid connection type, and an unknown action throws ArgumentException
            // here rather than returning an error.
            Assert.Throws<ArgumentException>(() => focuser.Action("SetConnectionType", "COM"));
            Assert.Throws<ArgumentException>(() => focuser.Action("NoSuchAction", ""));
        }

        [Fact]
        public void WiFiScanSettingsAndIPSettings()
        {
            var hub = ConnectedHub();

            hub.PerformWiFiScan();
            Until(() => hub.WiFiScanComplete, "the WiFi scan", 20);
            // The three networks are compared in sorted order, since the order in which they are
            // found is not asserted.
            Assert.Equal(new[] { "Dome Camera", "Observatory", "Old Router" }, hub.FoundNetworks.Select(n => n.IndexedNetworkSSID).OrderBy(s => s));
            var networks = StandIn.NearbyNetworks;
            // An empty NearbyNetworks makes the next scan find nothing; the old list is put back
            // in finally.
            StandIn.NearbyNetworks = new (string, int, int)[0];
            try
            {
                hub.PerformWiFiScan();
                Until(() => hub.WiFiScanComplete, "the empty WiFi scan", 20);
                // Waits half a second after completion so that any results still arriving would
                // show up before the empty check.
                Thread.Sleep(500);
                Assert.Empty(hub.FoundNetworks);
            }
            finally
            {
                StandIn.NearbyNetworks = networks;
            }

            // The SSID is 24 characters and the key 26, both within the limits HubErrorTests
            // checks.
            hub.WiFiNetworkSSID = "A network name of 24 chr";
            hub.WiFiNetworkSecurityMode = "D";
            hub.WiFiNetworkSecurityKey = "0123456789abcdef0123456789";
            hub.WiFiNetworkWepKeyIndex = 2;
            hub.WiFiPushChanges();
            hub.ConfigureWiFiIPSettings(IPAddress.Parse("10.1.1.20"), IPAddress.Parse("255.255.255.0"), IPAddress.Parse("10.1.1.1"), false);
            hub.ConfigureHubIPSettings(IPAddress.Parse("10.1.1.21"), IPAddress.Parse("255.255.255.0"), IPAddress.Parse("10.1.1.1"), false);
            // Applying the hub's wired IP settings leaves it disconnected, so it is reconnected to
            // read everything back.
            Assert.False(hub.IsHubConnected);
            hub.ConnectHub();

            Assert.Equal("A network name of 24 chr", hub.WiFiNetworkSSID);
            Assert.Equal("D", hub.WiFiNetworkSecurityMode);
            Assert.Equal("0123456789abcdef0123456789", hub.WiFiNetworkSecurityKey);
            Assert.Equal(2, hub.WiFiNetworkWepKeyIndex);
            Assert.Equal("Connected and Functioning Properly", hub.WiFiStatus);
            Assert.Equal(IPAddress.Parse("10.1.1.20"), hub.LastWiFiIPSettings.IP);
            Assert.False(hub.LastWiFiIPSettings.DHCP);
            Assert.Equal(IPAddress.Parse("10.1.1.21"), hub.LastHubIPSettings.StaticIP);
            Assert.Equal(IPAddress.Parse("10.1.1.1"), hub.LastHubIPSettings.Gateway);
            Assert.False(hub.DHCPOn);

            // Resetting WiFi and wired Ethernet brings back security mode A, DHCP on both links,
            // and a static address of 169.254.1.1.
            hub.WiFiResetDefaults();
            hub.ResetWiredEthernet();
            hub.DisconnectHub();
            hub.ConnectHub();

            Assert.Equal("A", hub.WiFiNetworkSecurityMode);
            Assert.True(hub.LastWiFiIPSettings.DHCP);
            Assert.True(hub.LastHubIPSettings.DHCP);
            Assert.Equal(IPAddress.Parse("169.254.1.1"), hub.LastHubIPSettings.StaticIP);
            hub.DisconnectHub();
        }

        [Fact]
        public void LostLinkDisconnectsASerialHubAndReconnectsANetworkHub()
        {
            var bridge = SerialBridge(out var port);
            // A serial hub through the bridge and a wired hub are connected to the same hub at
            // once.
            var serialHub = ConnectedHub(ConnectionMethods.Serial, port);
            var networkHub = ConnectedHub();
            try
            {
                // With StandIn silent, the serial hub disconnects while the network hub starts
                // reconnecting.
                StandIn.Silent = true;
                Until(() => !serialHub.IsHubConnected, "the serial hub to give up");
                Until(() => networkHub.ReconnectInProgress, "the network hub to try again");

                StandIn.Silent = false;
                // Once StandIn answers again, the network hub finishes reconnecting within 20 s,
                // and the serial hub stays disconnected.
                Until(() => !networkHub.ReconnectInProgress && networkHub.IsHubConnected, "the reconnect", 20);
                Assert.False(serialHub.IsHubConnected);
            }
            finally
            {
                // Silent is cleared and the bridge is killed even after a failure, so later tests
                // get an answering hub.
                StandIn.Silent = false;
                bridge.Kill();
                networkHub.DisconnectHub();
            }
        }
    }
}
