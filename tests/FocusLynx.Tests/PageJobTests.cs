/*
 * Drives each web page through bUnit as a user would, inside the main layout built by
 * PageTestContext, then checks both the rendered markup and the hub objects held by the static
 * HubStorage. Focuser pages take an ID that counts two per hub, so 0 is the first hub's Focuser1
 * and 1 its Focuser2, while hub pages take the hub's key. Actions that reach the hub are checked
 * with WaitForAssertion or Until because their effect lands after the click. Navigation buttons
 * are checked through the NavigationManager's Uri.
 */
using System;
using System.Linq;
using Bunit;
using FocusLynx.Alpaca.Alpaca.Server.Pages;
using FocusLynx.Alpaca.Pages;
using Jalrobex.FocusLynx;
using TorriTor;
using Xunit;
using static FocusLynx.Tests.HubHelpers;

namespace FocusLynx.Tests
{
    /// <summary>
    /// The web pages' jobs, each through the page component and the real HubStorage against the
    /// hub stand-in.
    /// </summary>
    public class PageJobTests : PageTestContext
    {
        /// <summary>
        /// Shared timeout for WaitForAssertion, which re-runs its assertion on each render until it
        /// passes or this time runs out.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        [Fact]
        public void FocuserPageConnectsMovesAndDisconnects()
        {
            var page = Page<FocuserControl>(nameof(FocuserControl.FocuserID), 0);
            var focuser = FirstHub.Focuser1;

            // Waiting for 20.50 to appear in the markup is this test's signal that the connect has
            // completed.
            Click(page, "Connect");
            page.WaitForAssertion(() => Assert.Contains("20.50", page.Markup), Wait);
            Assert.Contains(focuser.Nickname, page.Markup);

            // Number field 1 holds the absolute target for Move To; field 0, set below, holds the
            // step that Out adds and In subtracts.
            Change(page, "input[type=number]", 3000, 1);
            Click(page, "Move To:");
            page.WaitForAssertion(() => Assert.Equal(3000, focuser.Position), Wait);
            page.WaitForAssertion(() => Assert.Contains(">3000<", page.Markup), Wait);

            // Trace: 3000 plus a step of 250 gives 3250 after Out, and In brings it back to 3000.
            Change(page, "input[type=number]", 250, 0);
            Click(page, "Out");
            page.WaitForAssertion(() => Assert.Equal(3250, focuser.Position), Wait);
            Click(page, "In");
            page.WaitForAssertion(() => Assert.Equal(3000, focuser.Position), Wait);

            // Center starts a move upward from 3000; the range check below, whose top is one less
            // than half of MaxPosition, shows Halt stopped it short of that point.
            Click(page, "Center");
            page.WaitForAssertion(() => Assert.True(focuser.Position > 3000), Wait);
            Click(page, "Halt");
            page.WaitForAssertion(() => Assert.False(focuser.IsMoving), Wait);
            Assert.InRange(focuser.Position, 3000, focuser.MaxPosition / 2 - 1);

            // A hub without homing is expected to sync to half of MaxPosition instead, so the
            // expected position follows CanHome.
            Click(page, focuser.CanHome ? "Home" : "Sync");
            page.WaitForAssertion(() => Assert.Equal(focuser.CanHome ? 0 : focuser.MaxPosition / 2, focuser.Position), Wait);

            // The first checkbox in the main area toggles temperature compensation; turning it off
            // is checked without waiting.
            Change(page, ".main input[type=checkbox]", true);
            page.WaitForAssertion(() => Assert.True(focuser.TempComp), Wait);
            Change(page, ".main input[type=checkbox]", false);
            Assert.False(focuser.TempComp);

            Click(page, "Disconnect");
            page.WaitForAssertion(() => Assert.Contains(">Connect<", page.Markup), Wait);
            Assert.False(focuser.Connected);
        }

        [Fact]
        public void HubSettingsPageConnectsTheChosenAddressAndSetsTheLED()
        {
            var page = Page<HubSettings>(nameof(HubSettings.HubID), 0);

            // After Refresh, the third checkbox and the third select choose Wi-Fi and the address,
            // as the asserts show, replacing the wired link the context set up.
            Click(page, "Refresh");
            Change(page, "input[type=checkbox]", true, 2);
            Change(page, "select", Address, 2);
            Click(page, "Connect");
            page.WaitForAssertion(() => Assert.Contains(">2.7.0<", page.Markup), Wait);
            Assert.Equal(ConnectionMethods.WiFi, FirstHub.ConnectionMethod);
            Assert.Equal(Address, FirstHub.SavedIPAddress);

            // Using 43 when the brightness is already 42, and 42 otherwise, makes the change a
            // real one, so the immediate assert proves the slider wrote it.
            var brightness = FirstHub.LedBrightness == 42 ? 43 : 42;
            Change(page, "#myRange", brightness);
            Assert.Equal(brightness, FirstHub.LedBrightness);

            Click(page, "Wired IP Config");
            Assert.EndsWith("/wiredip/0", Uri);
            Click(page, "WiFi Config");
            Assert.EndsWith("/wifisetup/0", Uri);
            Click(page, "Setup Focuser 2");
            Assert.EndsWith("/focusersettings/1", Uri);

            Click(page, "Disconnect");
            page.WaitForAssertion(() => Assert.Contains(">Connect<", page.Markup), Wait);
            Assert.False(FirstHub.IsHubConnected);
        }

        [Fact]
        public void HubsPageAddsAndRemovesHubsAndTheMenuFollows()
        {
            // HubStorage is static and shared by every test, so hubs other than key 0 are removed
            // to start from one hub.
            foreach (var key in HubStorage.Hubs.GetKeys())
            {
                if (key != 0) HubStorage.RemoveInstance(key);
            }
            var page = Page<Hubs>();
            // Menu entries before any adds; each added hub is expected to add one.
            var menuEntries = page.FindAll("li.nav-item").Count;

            Click(page, "Add");
            var first = HubStorage.Hubs.GetKeys().Max();
            Click(page, "Add");
            var added = HubStorage.Hubs.GetKeys().Max();
            page.WaitForAssertion(() => Assert.Equal(menuEntries + 2, page.FindAll("li.nav-item").Count), Wait);
            Assert.Contains("Added a new Hub.", page.Markup);
            // The new hub's first focuser link uses twice its key as the focuser ID.
            Assert.Contains($"href=\"focuser/{added * 2}\"", page.Markup);

            Change(page, ".main input[type=checkbox]", true);
            Change(page, ".main select", added.ToString());
            Click(page, "Remove");
            Assert.False(HubStorage.Hubs.ContainsKey(added));
            Assert.Contains("Removed hub", page.Markup);
            // The select is left as it is here, and the assert below shows the other added hub is
            // the one removed.
            Change(page, ".main input[type=checkbox]", true);
            Click(page, "Remove");
            Assert.False(HubStorage.Hubs.ContainsKey(first));
            page.WaitForAssertion(() => Assert.Equal(menuEntries, page.FindAll("li.nav-item").Count), Wait);
            Change(page, ".main input[type=checkbox]", true);
            Click(page, "Remove");
            Assert.Contains("You cannont remove the default hub.", page.Markup);
        }

        [Fact]
        public void FocuserSettingsPageLoadsSavesSyncsAndResets()
        {
            // Focuser ID 1 is the first hub's second focuser; its name field starts filled with
            // the stored nickname.
            var page = Page<FocuserSettings>(nameof(FocuserSettings.FocuserID), 1);
            var focuser = FirstHub.Focuser2;
            Assert.Equal(focuser.Nickname, page.Find("input[name=fname]").GetAttribute("value"));

            Change(page, "input[name=fname]", "Page Guider");
            Change(page, "#backlashsteps", 77);
            Change(page, "#temperatureoffset", 2.5);
            Click(page, "Save");
            Assert.Contains("Settings saved!", page.Markup);
            // RefreshConfigNow asks for the config again, and Until waits for the saved values;
            // the offset is compared only once those match.
            focuser.RefreshConfigNow();
            Until(() => focuser.Nickname == "Page Guider" && focuser.BacklashCompSteps == 77, "the saved settings");
            Assert.Equal(2.5, focuser.TemperatureOffset);

            Change(page, "#sync", 4321);
            Click(page, "Sync");
            Until(() => focuser.Position == 4321, "the synced position");

            // The reset checkbox must be ticked for Reset to act; the defaults expected are the
            // nickname Focuser 2 and an offset of 0.
            Change(page, "#reset", true);
            Click(page, "Reset");
            Assert.Contains("Focuser has been reset to defaults.", page.Markup);
            Until(() => focuser.Nickname == "Focuser 2", "the default nickname");
            Assert.Equal(0, focuser.TemperatureOffset);

            Click(page, "Temp. Comp.");
            Assert.EndsWith("/tempcomp/1", Uri);
        }

        [Fact]
        public void TempCompPageLoadsAndSavesTheModes()
        {
            // Text input 2 is mode C's name, and number inputs come in pairs per mode, coefficient
            // then intercept, so 4 and 5 belong to mode C.
            var page = Page<TempComp>(nameof(TempComp.FocuserID), 0);
            var focuser = FirstHub.Focuser1;
            Assert.Equal(focuser.GetTempCoeffName('C'), page.FindAll("input[type=text]")[2].GetAttribute("value"));
            Assert.Equal(focuser.GetTempCoeffValue('C').ToString(), page.FindAll("input[type=number]")[4].GetAttribute("value"));

            Change(page, "input[type=text]", "Cold night", 2);
            Change(page, "input[type=number]", -321, 4);
            Change(page, "input[type=number]", -20000, 5);
            Change(page, ".main select", "C");
            Click(page, "Save");
            Assert.Contains("Settings saved!", page.Markup);

            // The name is checked at once; coefficient, intercept and mode are checked after a
            // disconnect and reconnect, so they hold on a new connection.
            Assert.Equal("Cold night", focuser.GetTempCoeffName('C'));
            FirstHub.DisconnectHub();
            FirstHub.ConnectHub();
            Assert.Equal(-321, focuser.GetTempCoeffValue('C'));
            Assert.Equal(-20000, focuser.GetTempCompIntercept('C'));
            Assert.Equal('C', focuser.TempCompMode);
        }

        [Fact]
        public void WiFiSetupPageScansAndSavesANetwork()
        {
            var page = Page<WiFiSetup>(nameof(WiFiSetup.HubID), 0);

            Click(page, "Scan");
            page.WaitForAssertion(() => Assert.Contains(">Old Router<", page.Markup), TimeSpan.FromSeconds(30));
            // Button's First throws while no Scan button is rendered, so this retries until the
            // button is shown again.
            page.WaitForAssertion(() => Assert.NotNull(Button(page, "Scan")), Wait);
            Change(page, "#networks", "Observatory");
            Change(page, "input[name=password]", "stargazer22");
            Click(page, "Save");
            Assert.Contains("Wi-Fi network information updated.", page.Markup);
            Assert.EndsWith("/instancesettings/0", Uri);

            FirstHub.ConnectHub();
            Assert.Equal("Observatory", FirstHub.WiFiNetworkSSID);
            Assert.Equal("B", FirstHub.WiFiNetworkSecurityMode);
            Assert.Equal("stargazer22", FirstHub.WiFiNetworkSecurityKey);

            Click(page, "Setup");
            Assert.EndsWith("/wifiip/0", Uri);
        }

        [Fact]
        public void IPPagesSaveThroughIPConfigAndResetTheWiredSettings()
        {
            // On the Wi-Fi IP page, inputs 0 to 2 take address, mask and gateway, and input 3 is
            // the DHCP flag, switched off.
            var wifi = Page<WiFiIP>(nameof(WiFiIP.HubID), 0);
            Change(wifi, ".main input", "10.2.2.2", 0);
            Change(wifi, ".main input", "255.255.255.0", 1);
            Change(wifi, ".main input", "10.2.2.1", 2);
            Change(wifi, ".main input", false, 3);
            Click(wifi, "Save");
            Assert.Contains("Updated IP settings sent!", wifi.Markup);
            Assert.EndsWith("/wifisetup/0", Uri);

            var wired = Page<WiredIP>("HubID", 0);
            Change(wired, ".main input", "10.3.3.3", 0);
            Change(wired, ".main input", false, 3);
            Click(wired, "Save");
            Assert.Contains("Updated IP settings sent!", wired.Markup);
            FirstHub.ConnectHub();
            Assert.Equal("10.2.2.2", FirstHub.LastWiFiIPSettings.IP.ToString());
            Assert.False(FirstHub.LastWiFiIPSettings.DHCP);
            Assert.Equal("10.3.3.3", FirstHub.LastHubIPSettings.StaticIP.ToString());

            Click(wired, "Reset");
            Assert.Contains("Wired IP rest to default", wired.Markup);
            FirstHub.DisconnectHub();
            FirstHub.ConnectHub();
            Assert.Equal("169.254.1.1", FirstHub.LastHubIPSettings.StaticIP.ToString());
            Assert.True(FirstHub.LastHubIPSettings.DHCP);
        }

        [Fact]
        public void HelpPageShowsItsText()
        {
            var page = Page<Help>();

            Assert.Contains("Alpaca Help", page.Markup);
            Assert.Contains("Log files are automatically created", page.Markup);
        }
    }
}
