using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using TorriTor;
using System;
using System.Net;
using Jalrobex.FocusLynx;

namespace FocusLynx.Alpaca.Pages
{
    /// <summary>
    /// Blazor page that edits the Wi-Fi module's IP settings for one hub. Without a hub ID in the
    /// route, HubID stays zero and the first hub is used.
    /// </summary>
    [Route("/wifiip")]
    [Route("/wifiip/{HubID:int}")]
    public class WiFiIP : ComponentBase
    {

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private IToastService toastService { get; set; }

        /// <summary>
        /// The hub ID to configure. Defaults to zero
        /// </summary>
        [Parameter]
        public int HubID { get; set; } = 0;

        /// <summary>
        /// The hub currently being communicated with
        /// </summary>
        private HubRev3 Hub => HubStorage.Hubs.GetValue(HubID);


        #region Attributes

        /// <summary>
        /// Is the hub connected
        /// </summary>
        public bool HubConnected
        {
            get
            {
                // Reading this throws when HubID is not a key in HubStorage.Hubs, because Hub uses
                // GetValue rather than GetValueOrDefault.
                return Hub.IsHubConnected;
            }
            // The setter does nothing, so any value written here is dropped and the state always
            // comes from the hub.
            set { }
        }

        /// <summary>
        /// The current configured static IP address
        /// </summary>
        public string StaticIPAddress { get; set; }

        /// <summary>
        /// The mask of the static IP address
        /// </summary>
        public string StaticMask { get; set; }

        /// <summary>
        /// The MAC Address of the hub
        /// </summary>
        public string MacAddress { get; set; }

        /// <summary>
        /// The name of the hub
        /// </summary>
        public string NetBios { get; set; }

        /// <summary>
        /// The current IP
        /// </summary>
        public string IPAddress { get; set; }

        /// <summary>
        /// The current Network Mask
        /// </summary>
        public string Mask { get; set; }

        /// <summary>
        /// The current configured Gateway
        /// </summary>
        public string Gateway { get; set; }

        /// <summary>
        /// Whether the hub has DHCP enabled
        /// </summary>
        public bool DHCP { get; set; }

        #endregion

        #region Layout

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The sequence numbers stay fixed so the render tree can diff one render against the
            // next. Keep them unique and never reuse one when elements are added.
            builder.OpenElement(0, "body");
            builder.OpenElement(1, "fieldset");
            builder.AddMarkupContent(2, "<legend>WiFi IP Settings</legend>");

            //IP configuration editor
            builder.OpenComponent<IPConfig>(3);
            // Everything is passed to IPConfig by value. Edits made there come back only through
            // the Save callback.
            builder.AddAttribute(4, "IPAddress", IPAddress);
            builder.AddAttribute(5, "Mask", Mask);
            builder.AddAttribute(6, "Gateway", Gateway);
            builder.AddAttribute(7, "DHCP", DHCP);
            builder.AddAttribute(8, "StaticIPAddress", StaticIPAddress);
            builder.AddAttribute(9, "StaticMask", StaticMask);
            builder.AddAttribute(10, "MacAddress", MacAddress);
            builder.AddAttribute(11, "NetBios", NetBios);
            // Cancel takes an object argument so it fits EventCallback<object> and can also be
            // called directly with null.
            builder.AddAttribute(12, "Cancel", EventCallback.Factory.Create<object>(this, Cancel));
            builder.AddAttribute(13, "Save", EventCallback.Factory.Create<IPSettings>(this, Save));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Any failure here, including an unknown hub ID, shows an error and navigates back to the
        /// Wi-Fi setup page.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                // The hub must be connected before LastWiFiIPSettings can be read below.
                if (!HubConnected)
                    Hub.ConnectHub();

                //Set Initial Data Values
                IPAddress = Hub.LastWiFiIPSettings.IP.ToString();
                Mask = Hub.LastWiFiIPSettings.Mask.ToString();
                Gateway = Hub.LastWiFiIPSettings.Gateway.ToString();
                DHCP = Hub.LastWiFiIPSettings.DHCP;
                StaticIPAddress = Hub.LastWiFiIPSettings.StaticIP.ToString();
                StaticMask = Hub.LastWiFiIPSettings.StaticMask.ToString();
                MacAddress = Hub.LastWiFiIPSettings.MAC.ToString();
                NetBios = Hub.LastWiFiIPSettings.NetBIOS.ToString();


                // The base call runs only on success. On failure the page is left without calling
                // it.
                base.OnInitialized();
            }
            catch (Exception ex)
            {
                DisplayError(ex.Message);
                // Navigation is requested straight after the error toast, so the toast is shown
                // while the page changes.
                Cancel(null);
            }
        }


        protected override void OnAfterRender(bool firstRender)
        {
            // This checks for an unknown hub ID after the first render. It runs on every render,
            // so a missing hub triggers a redirect each time.
            if (HubStorage.Hubs.ContainsKey(HubID) == false)
            {
                DisplayError("Unknown hub requested, redirecting to default");
                // The redirect always goes to hub 0, whatever ID was requested.
                NavigationManager.NavigateTo("/instancesettings/0");
            }
            base.OnAfterRender(firstRender);
        }

        #endregion

        #region Actions

        /// <summary>
        /// Applies the new network settings and returns to the Wi-Fi setup page
        /// </summary>
        public void Save(IPSettings settings)
        {
            // A connection failure here is reported as "Error storing settings" and the page stays
            // open.
            try
            {
                if (!HubConnected)
                    Hub.ConnectHub();

                //Ensure IP Address Format
                if (System.Net.IPAddress.TryParse(settings.IPAddress, out System.Net.IPAddress ip) == false)
                {
                    // Validation stops at the first field that fails to parse, so the user sees
                    // only one warning at a time.
                    DisplayWarning("Error processing the IP Address, it may be invalid");
                    return;
                }

                //Ensure Mask Format
                if (System.Net.IPAddress.TryParse(settings.Mask, out System.Net.IPAddress mask) == false)
                {
                    DisplayWarning("Error processing the Mask, it may be invalid");
                    return;
                }

                //Ensure Gateway Format
                if (System.Net.IPAddress.TryParse(settings.Gateway, out System.Net.IPAddress gateway) == false)
                {
                    DisplayWarning("Error processing the Gateway, it may be invalid");
                    return;
                }

                // The address strings are parsed and checked here in the same order as the calls:
                // IP, then mask, then gateway.
                Hub.ConfigureWiFiIPSettings(ip, mask, gateway, settings.DHCP);

                DisplaySuccess("Updated IP settings sent!");

                // Reaching this line returns to the setup page after a successful send.
                Cancel(null);
            }
            catch (Exception ex)
            {
                DisplayError("Error storing settings: " + ex.Message);
            }
        }

        /// <summary>
        /// Just returns to the Wi-Fi setup page
        /// </summary>
        public void Cancel(object obj)
        {
            // The path is relative, so it resolves against the app's base URI.
            NavigationManager.NavigateTo(string.Format("wifisetup/{0}", HubID));
        }

        #endregion

        #region Messages

        /// <summary>
        /// Displays the specified error message
        /// </summary>
        private void DisplayError(string message)
        {
            toastService.ShowError(message);
        }

        /// <summary>
        /// Displays the specified warning
        /// </summary>
        private void DisplayWarning(string message)
        {
            toastService.ShowWarning(message);
        }

        /// <summary>
        /// Displays the specified success message
        /// </summary>
        private void DisplaySuccess(string message)
        {
            toastService.ShowSuccess(message);
        }

        #endregion
    }


 }
