using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using ASCOM.Alpaca.Responses;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Jalrobex.FocusLynx;
using System.Threading;

namespace FocusLynx.Alpaca.Controllers
{
    /// <summary>
    /// This class deals with 'management/' http requests.
    /// Since all the requests are the same except for one method name,
    /// the basics are handled here rather than in each
    /// controller that processes these requests.
    /// </summary>
    [ServiceFilter(typeof(AuthorizationFilter))]
    [ApiController]
    public class ManagementController : Controller
    {
        /// <summary>
        /// Post-increment, so the first transaction ID is 0. This counter is shared by all
        /// management requests and is separate from ServerManager's.
        /// </summary>
        static uint transactionID = 0;
        /// <summary>
        /// Returns the next server transaction ID
        /// </summary>
        static uint TransactionID { get { return Interlocked.Increment(ref transactionID) - 1; } }
        /// <summary>
        /// Returns the supported Alpaca API versions for this server.
        /// </summary>
        /// <param name="DeviceNumber">The device you'd like to talk to.</param>
        /// <param name="ClientID">The client ID associated with this request.</param>
        /// <param name="ClientTransactionID">The client transaction ID associated with this request.</param>
        [HttpGet, AllowAnonymous]
        [Route("management/apiversions")]
        public IntListResponse ApiVersions(int DeviceNumber, int ClientID = -1, uint ClientTransactionID = 0)
        {
            // Only Alpaca API version 1 is offered.
            List<int> versions = new List<int>() { 1 };
            return new IntListResponse(ClientTransactionID, TransactionID, versions);
        }

        /// <summary>
        /// Returns the server name, manufacturer and version for this service.
        /// </summary>
        /// <param name="DeviceNumber">The device you'd like to talk to.</param>
        /// <param name="ClientID">The client ID associated with this request.</param>
        /// <param name="ClientTransactionID">The client transaction ID associated with this request.</param>
        [Route("management/v1/description")]
        [AllowAnonymous]
        [HttpGet]
        public AlpacaDescriptionResponse Description(int DeviceNumber, int ClientID = -1, uint ClientTransactionID = 0)
        {
            Assembly thisAssembly = Assembly.GetExecutingAssembly();
            // ProductVersion is read from the version resource of this assembly's file on disk.
            FileVersionInfo thisAssemblyFileVersionInfo = FileVersionInfo.GetVersionInfo(thisAssembly.Location);
            string thisAssemblyProductVersion = thisAssemblyFileVersionInfo.ProductVersion;
            string thisAssemblyDescription = "Radian Focus";
            return new AlpacaDescriptionResponse(ClientTransactionID, TransactionID, new AlpacaDeviceDescription(thisAssemblyDescription, "Jalrobex, Inc.", thisAssemblyProductVersion, DeviceManager.GetLocation()));
        }

        /// <summary>
        /// Returns the list of device names configured on this server.
        /// </summary>
        /// <param name="DeviceNumber">The device you'd like to talk to.</param>
        /// <param name="ClientID">The client ID associated with this request.</param>
        /// <param name="ClientTransactionID">The client transaction ID associated with this request.</param>
        /// <returns></returns>
        [AllowAnonymous]
        [HttpGet]
        [Route("management/v1/configureddevices")]
        public AlpacaConfiguredDevicesResponse ConfiguredDevices(int DeviceNumber, int ClientID = -1, uint ClientTransactionID = 0)
        {
            // Hub key k maps to device numbers 2k for Focuser1 and 2k+1 for Focuser2. For example,
            // hub 3 gives 6 and 7. Number 2k+1 stays unused when the hub has no Focuser2.
            List<AlpacaConfiguredDevice> deviceList = new List<AlpacaConfiguredDevice>();

            foreach (KeyValuePair<int,TorriTor.HubRev3> kvp in HubStorage.Hubs)
            {
                try
                {
                    string nickname1 = GetNickName(kvp.Value.Focuser1.Nickname, kvp.Value.Focuser1.Name, kvp.Value.HubController.Controller.ToString());

                    // A duplicate name gets the hub key appended, so "Main" on hub 2 becomes "Main
                    // - 2". The suffixed name is not checked again.
                    if (deviceList.Any(d => d.DeviceName == nickname1))
                    {
                        nickname1 = $"{nickname1} - {kvp.Key}";
                    }
                    deviceList.Add(new AlpacaConfiguredDevice(nickname1, "Focuser", (kvp.Key * 2), kvp.Value.Focuser1.InstanceUUID));

                    if (kvp.Value.HubController.SupportsFocuser2)
                    {
                        string nickname2 = GetNickName(kvp.Value.Focuser2.Nickname, kvp.Value.Focuser2.Name, kvp.Value.HubController.Controller.ToString());

                        if (deviceList.Any(d => d.DeviceName == nickname2))
                        {
                            nickname2 = $"{nickname2} - {kvp.Key}";
                        }
                        deviceList.Add(new AlpacaConfiguredDevice(nickname2, "Focuser", (kvp.Key * 2) + 1, kvp.Value.Focuser2.InstanceUUID));
                    }
                }
                catch (Exception e)
                {
                    // A failing hub is logged and skipped so the other hubs still appear. A
                    // Focuser1 entry added before the failure stays in the list. Logging errors
                    // are swallowed so a response is always returned.
                    try
                    {
                        Jalrobex.FocusLynx.Logging.LogMessage(e);
                    }
                    catch { }
                }
            }

            AlpacaConfiguredDevicesResponse response = new AlpacaConfiguredDevicesResponse(ClientTransactionID, TransactionID, deviceList);


            return response;
        }

        /// <summary>
        /// Returns alt when nickname is null or empty. A whitespace-only nickname is kept as is.
        /// </summary>
        private string GetNickName(string nickname, string alt, string controller)
        {
            if (nickname == null || nickname == String.Empty)
            {
                nickname = alt;
            }

            return nickname;
        }
    }
}
