/*
 * Drives the program's Alpaca HTTP and UDP endpoints as a client would and checks the JSON names
 * and values to the letter. Requests go through Get or Put, which add ClientID 7 and a new
 * transaction ID, and then through Answer, which demands HTTP 200 and the echoed ID, so Alpaca
 * errors are read from the body. The constructor leaves hub 0 disconnected and set for wired
 * Ethernet at Address, and Dispose disconnects every hub, so each test starts with focuser 0
 * disconnected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using FocusLynx.Alpaca;
using Jalrobex.FocusLynx;
using Xunit;
using static FocusLynx.Tests.HubHelpers;

namespace FocusLynx.Tests
{
    /// <summary>
    /// The Alpaca API as a client uses it, over HTTP and UDP against the running program and the
    /// hub stand-in. The field names are checked to the letter.
    /// </summary>
    public class AlpacaApiTests : IDisposable
    {
        /// <summary>
        /// Shared by all tests; its Client reaches the running program and its Port is what
        /// discovery must report.
        /// </summary>
        private readonly ProgramHost host = ProgramHost.Shared;
        /// <summary>
        /// Incremented before each request, so a test's first request sends 101, the value Answer
        /// then expects echoed.
        /// </summary>
        private uint clientTransactionID = 100;

        public AlpacaApiTests()
        {
            // Disconnects hub 0 if it is linked and points it at Address over wired Ethernet, so a
            // later connected PUT links it to the local hub.
            var hub = HubStorage.Hubs.GetValue(0);
            if (hub.IsHubConnected) hub.DisconnectHub();
            hub.SavedIPAddress = Address;
            hub.ConnectionMethod = TorriTor.ConnectionMethods.WiredEthernet;
        }

        public void Dispose()
        {
            foreach (var hub in HubStorage.Hubs) hub.Value.DisconnectHub();
        }

        private JsonElement Get(string path)
        {
            var answer = host.Client.GetAsync($"{path}?ClientID=7&ClientTransactionID={++clientTransactionID}").Result;
            return Answer(answer);
        }

        private JsonElement Put(string path, params (string Name, string Value)[] form)
        {
            var fields = form.Select(f => new KeyValuePair<string, string>(f.Name, f.Value))
                .Append(new KeyValuePair<string, string>("clientid", "7"))
                .Append(new KeyValuePair<string, string>("ClientTransactionID", (++clientTransactionID).ToString()));
            return Answer(host.Client.PutAsync(path, new FormUrlEncodedContent(fields)).Result);
        }

        private JsonElement Answer(HttpResponseMessage answer)
        {
            // Alpaca errors also come with status 200, which ErrorsComeBackAsAlpacaErrors relies
            // on; any other status fails the test here.
            Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
            var json = JsonDocument.Parse(answer.Content.ReadAsStringAsync().Result).RootElement;
            Assert.Equal(clientTransactionID, json.GetProperty("ClientTransactionID").GetUInt32());
            Assert.True(json.TryGetProperty("ServerTransactionID", out _));
            return json;
        }

        private static void NoError(JsonElement json)
        {
            Assert.Equal(0, json.GetProperty("ErrorNumber").GetInt32());
            Assert.Equal("", json.GetProperty("ErrorMessage").GetString());
        }

        [Fact]
        public void DiscoveryAnswersWithThePort()
        {
            // Binds an ephemeral loopback port; the 5 second receive timeout makes a missing
            // answer fail the test instead of blocking it.
            using var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            client.Client.ReceiveTimeout = 5000;
            // Port 32227 is the Alpaca discovery port, and alpacadiscovery1 is the discovery
            // request.
            client.Send(Encoding.ASCII.GetBytes("alpacadiscovery1"), new IPEndPoint(IPAddress.Loopback, 32227));

            var from = new IPEndPoint(IPAddress.Any, 0);
            var answer = JsonDocument.Parse(Encoding.ASCII.GetString(client.Receive(ref from))).RootElement;

            Assert.Equal(host.Port, answer.GetProperty("alpacaport").GetInt32());
        }

        [Fact]
        public void ManagementAnswersVersionsDescriptionAndDevices()
        {
            // Connects hub 0 through the API before the hub list is trimmed to hub 0 plus two new,
            // unconnected hubs.
            Put("api/v1/focuser/0/connected", ("Connected", "true"));
            var hub = HubStorage.Hubs.GetValue(0);
            foreach (var key in HubStorage.Hubs.GetKeys().Where(k => k != 0)) HubStorage.RemoveInstance(key);
            HubStorage.AddNewInstance();
            HubStorage.AddNewInstance();
            ServerSettings.Default.Location = "Dome 2";

            Assert.Equal(new[] { 1 }, Get("management/apiversions").GetProperty("Value").EnumerateArray().Select(v => v.GetInt32()));
            var description = Get("management/v1/description").GetProperty("Value");
            Assert.Equal("Dome 2", description.GetProperty("Location").GetString());
            Assert.Equal("Jalrobex, Inc.", description.GetProperty("Manufacturer").GetString());
            Assert.False(string.IsNullOrEmpty(description.GetProperty("ServerName").GetString()));
            Assert.False(string.IsNullOrEmpty(description.GetProperty("ManufacturerVersion").GetString()));

            var devices = Get("management/v1/configureddevices").GetProperty("Value").EnumerateArray().ToList();
            // The numbers 0, 1, 2, 4 show connected hub 0 listing both of its focusers and each
            // added hub listing one entry, with 3 left out.
            Assert.Equal(new[] { 0, 1, 2, 4 }, devices.Select(d => d.GetProperty("DeviceNumber").GetInt32()));
            Assert.All(devices, d => Assert.Equal("Focuser", d.GetProperty("DeviceType").GetString()));
            Assert.Equal(hub.Focuser1.InstanceUUID, devices[0].GetProperty("UniqueID").GetString());
            Assert.Equal(hub.Focuser2.InstanceUUID, devices[1].GetProperty("UniqueID").GetString());
            Assert.Equal(hub.Focuser2.Nickname, devices[1].GetProperty("DeviceName").GetString());
            // The added hubs get default names, the second made distinct by a " - 2" suffix.
            Assert.Equal("Radian Raptor", devices[2].GetProperty("DeviceName").GetString());
            Assert.Equal("Radian Raptor - 2", devices[3].GetProperty("DeviceName").GetString());
        }

        [Fact]
        public void DeviceApiDrivesTheFocuser()
        {
            Assert.False(Get("api/v1/focuser/0/connected").GetProperty("Value").GetBoolean());
            NoError(Put("api/v1/focuser/0/connected", ("Connected", "true")));
            Assert.True(Get("api/v1/focuser/0/connected").GetProperty("Value").GetBoolean());
            Assert.Equal(3, Get("api/v1/focuser/0/interfaceversion").GetProperty("Value").GetInt32());

            var start = Get("api/v1/focuser/0/position").GetProperty("Value").GetInt32();
            // Moves 5000 steps toward the middle: a start of 2000 targets 7000, and a start of
            // 70000 targets 65000, so the target stays inside the range.
            var target = start < 60000 ? start + 5000 : start - 5000;
            // Sent with a lower-case position field; the later move uses Position, so both
            // spellings must be accepted.
            NoError(Put("api/v1/focuser/0/move", ("position", target.ToString())));
            // Position is polled until it reaches the target, then ismoving until it clears,
            // because the move runs on after the PUT returns.
            Until(() => Get("api/v1/focuser/0/position").GetProperty("Value").GetInt32() == target, "the move");
            Until(() => !Get("api/v1/focuser/0/ismoving").GetProperty("Value").GetBoolean(), "the end of the move");

            // Heads for the far end (120000 when the target is below 60000, else 0), far enough
            // that ismoving is still true when it is read right after.
            NoError(Put("api/v1/focuser/0/move", ("Position", (target < 60000 ? 120000 : 0).ToString())));
            Assert.True(Get("api/v1/focuser/0/ismoving").GetProperty("Value").GetBoolean());
            NoError(Put("api/v1/focuser/0/halt"));
            Until(() => !Get("api/v1/focuser/0/ismoving").GetProperty("Value").GetBoolean(), "the halt");

            NoError(Put("api/v1/focuser/0/tempcomp", ("TempComp", "true")));
            Assert.True(Get("api/v1/focuser/0/tempcomp").GetProperty("Value").GetBoolean());
            NoError(Put("api/v1/focuser/0/tempcomp", ("TempComp", "false")));
            Assert.False(Get("api/v1/focuser/0/tempcomp").GetProperty("Value").GetBoolean());
            Assert.True(Get("api/v1/focuser/0/tempcompavailable").GetProperty("Value").GetBoolean());
            // The reported temperature includes the focuser's TemperatureOffset; removing it must
            // leave 20.5, to three decimal places.
            Assert.Equal(20.5, Get("api/v1/focuser/0/temperature").GetProperty("Value").GetDouble() - HubStorage.GetFocuser(0).TemperatureOffset, 3);
            Assert.True(Get("api/v1/focuser/0/stepsize").GetProperty("Value").GetDouble() > 0);
            Assert.Equal(HubStorage.GetFocuser(0).MaxPosition, Get("api/v1/focuser/0/maxstep").GetProperty("Value").GetInt32());

            Assert.Equal("2.7.0", Put("api/v1/focuser/0/action", ("Action", "GetFirmwareVersion"), ("Parameters", "")).GetProperty("Value").GetString());
            NoError(Put("api/v1/focuser/0/action", ("Action", "SetTempCoeffValue"), ("Parameters", "A|-42")));
            // The refresh answer is not checked; Until then polls GetTempCoeffValue until the new
            // -42 is read back from the hub.
            Put("api/v1/focuser/0/action", ("Action", "RefreshConfigNow"), ("Parameters", ""));
            Until(() => Put("api/v1/focuser/0/action", ("Action", "GetTempCoeffValue"), ("Parameters", "A")).GetProperty("Value").GetString() == "-42", "the coefficient");
            NoError(Put("api/v1/focuser/0/action", ("Action", "SetTempCoeffValue"), ("Parameters", "A|86")));

            // With PreventDisconnects on, a disconnect PUT reports no error, but the focuser stays
            // connected.
            ServerSettings.Default.PreventDisconnects = true;
            ServerSettings.Default.PreventDispose = false;
            NoError(Put("api/v1/focuser/0/connected", ("Connected", "false")));
            Assert.True(Get("api/v1/focuser/0/connected").GetProperty("Value").GetBoolean());
            // With PreventDisconnects off, the same PUT disconnects; both settings stay as last
            // set in the shared ServerSettings.
            ServerSettings.Default.PreventDisconnects = false;
            ServerSettings.Default.PreventDispose = true;
            NoError(Put("api/v1/focuser/0/connected", ("Connected", "false")));
            Assert.False(Get("api/v1/focuser/0/connected").GetProperty("Value").GetBoolean());
        }

        [Fact]
        public void ErrorsComeBackAsAlpacaErrors()
        {
            // Reading a value while disconnected gives 0x500, a message containing "connected",
            // and no Value field at all.
            var notConnected = Get("api/v1/focuser/0/position");
            Assert.Equal(0x500, notConnected.GetProperty("ErrorNumber").GetInt32());
            Assert.Contains("connected", notConnected.GetProperty("ErrorMessage").GetString());
            Assert.False(notConnected.TryGetProperty("Value", out _));

            Put("api/v1/focuser/0/connected", ("Connected", "true"));
            // A position that is not a number and an unknown action both give 0x401; the raw
            // commandblind gives 0x400.
            Assert.Equal(0x401, Put("api/v1/focuser/0/move", ("Position", "far")).GetProperty("ErrorNumber").GetInt32());
            Assert.Equal(0x401, Put("api/v1/focuser/0/action", ("Action", "NoSuchAction"), ("Parameters", "")).GetProperty("ErrorNumber").GetInt32());
            Assert.Equal(0x400, Put("api/v1/focuser/0/commandblind", ("Command", "HALT"), ("Raw", "true")).GetProperty("ErrorNumber").GetInt32());

            // Sent directly rather than through Get, because Answer would fail on the HTTP 400
            // that unknown device number 41 gets; the body must name the number.
            var unknown = host.Client.GetAsync("api/v1/focuser/41/position?ClientTransactionID=1").Result;
            Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
            Assert.Contains("41", unknown.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void SetupRedirectsToTheFocuserPage()
        {
            // The setup URL answers with a 302 to the focuser's own page, which is visible only
            // because the client does not follow the redirect.
            var answer = host.Client.GetAsync("setup/v1/focuser/3/setup").Result;

            Assert.Equal(HttpStatusCode.Redirect, answer.StatusCode);
            Assert.Equal("/focuser/3", answer.Headers.Location.OriginalString);
        }
    }
}
