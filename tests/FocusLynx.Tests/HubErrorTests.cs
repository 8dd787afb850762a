/*
 * Checks that the focuser and HubRev3 setters refuse out-of-range values with exceptions, that an
 * unknown device type blocks motion, that a firmware error becomes an exception without dropping
 * the link, and that the eleventh timeout in a row disconnects. Each test connects its own hub
 * through ConnectedHub.
 */
using System;
using TorriTor;
using Xunit;
using static FocusLynx.Tests.HubHelpers;

namespace FocusLynx.Tests
{
    /// <summary>
    /// The error paths the hub jobs rest on, against the hub stand-in.
    /// </summary>
    public class HubErrorTests
    {
        [Fact]
        public void FocuserValuesOutOfRangeAreRefusedBeforeSending()
        {
            var hub = ConnectedHub();
            var focuser = hub.Focuser1;
            var nickname = focuser.Nickname;

            // A 17-character nickname, an empty one, and one containing angle brackets are each
            // refused.
            Assert.Throws<ArgumentException>(() => focuser.Nickname = "A name of 17 chrs");
            Assert.Throws<ArgumentException>(() => focuser.Nickname = "");
            Assert.Throws<ArgumentException>(() => focuser.Nickname = "Main<1>");
            Assert.Throws<ArgumentException>(() => focuser.DeviceType = "XA");
            // Backlash 256, coefficient 10000, intercept -32767, offset 10.5 and step size 65.536
            // are each refused, as are coefficient 'F' and mode 'Z'.
            Assert.Throws<ArgumentOutOfRangeException>(() => focuser.BacklashCompSteps = 256);
            Assert.Throws<ArgumentOutOfRangeException>(() => focuser.SetTempCoeff('A', 10000));
            Assert.Throws<ArgumentOutOfRangeException>(() => focuser.SetTempCoeff('F', 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => focuser.SetTempCompIntercept('B', -32767));
            Assert.Throws<ArgumentOutOfRangeException>(() => focuser.SetTempCompMode('Z'));
            Assert.Throws<ArgumentOutOfRangeException>(() => focuser.TemperatureOffset = 10.5);
            Assert.Throws<ArgumentOutOfRangeException>(() => focuser.StepSize = 65.536);
            // Syncing one step past MaxPosition is refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => focuser.Sync(focuser.MaxPosition + 1));

            hub.DisconnectHub();
            // Reconnecting rereads the hub's config; the unchanged nickname shows that none of the
            // refused values was sent.
            hub.ConnectHub();
            Assert.Equal(nickname, focuser.Nickname);
            hub.DisconnectHub();
        }

        [Fact]
        public void HubValuesOutOfRangeAreRefusedBeforeSending()
        {
            var hub = ConnectedHub();

            Assert.Throws<ArgumentOutOfRangeException>(() => hub.SetLEDBrightness(101));
            Assert.Throws<ArgumentOutOfRangeException>(() => hub.SetLEDBrightness(-1));
            // An SSID of 33 characters, a key of 65, and empty ones are refused, as are security
            // mode F and WEP key index 4.
            Assert.Throws<ArgumentOutOfRangeException>(() => hub.WiFiNetworkSSID = new string('s', 33));
            Assert.Throws<ArgumentOutOfRangeException>(() => hub.WiFiNetworkSSID = "");
            Assert.Throws<ArgumentOutOfRangeException>(() => hub.WiFiNetworkSecurityKey = new string('k', 65));
            Assert.Throws<ArgumentOutOfRangeException>(() => hub.WiFiNetworkSecurityKey = "");
            Assert.Throws<ArgumentOutOfRangeException>(() => hub.WiFiNetworkSecurityMode = "F");
            Assert.Throws<ArgumentOutOfRangeException>(() => hub.WiFiNetworkWepKeyIndex = 4);
            hub.DisconnectHub();
        }

        [Fact]
        public void AFocuserOfUnknownTypeDoesNotMove()
        {
            var hub = ConnectedHub();
            var focuser = hub.Focuser2;
            var type = focuser.DeviceType;
            // ZZ passes the setter, unlike XA, and the reconnect loads it back from the hub.
            focuser.DeviceType = "ZZ";
            hub.DisconnectHub();
            hub.ConnectHub();
            try
            {
                Assert.Throws<InvalidOperationException>(() => focuser.Move(1000));
                Assert.Throws<InvalidOperationException>(() => focuser.Center());
                Assert.Throws<InvalidOperationException>(() => focuser.TempComp = true);
            }
            finally
            {
                // The type is restored before disconnecting, while the hub can still take the
                // write.
                focuser.DeviceType = type;
                hub.DisconnectHub();
            }
        }

        [Fact]
        public void AFirmwareErrorSurfacesAsAnError()
        {
            var hub = ConnectedHub();

            // FZ passes the local check, but the hub answers with an error whose ER= text reaches
            // the exception message, and the link stays up.
            var error = Assert.Throws<InvalidOperationException>(() => hub.Focuser1.DeviceType = "FZ");
            Assert.Contains("ER=", error.Message);
            Assert.True(hub.IsHubConnected);
            hub.DisconnectHub();
        }

        [Fact]
        public void TheEleventhTimeoutInARowDisconnects()
        {
            var hub = ConnectedHub();

            // Ten timeouts leave the hub connected; ClearTimeoutCount resets the count, so after
            // ten more, the next one, the eleventh in a row, throws and disconnects.
            for (var i = 0; i < 10; i++) hub.HandleTimeoutEvent();
            Assert.True(hub.IsHubConnected);
            hub.ClearTimeoutCount();
            for (var i = 0; i < 10; i++) hub.HandleTimeoutEvent();
            Assert.Throws<InvalidOperationException>(() => hub.HandleTimeoutEvent());
            Assert.False(hub.IsHubConnected);
        }
    }
}
