/*
 * Shows the Wi-Fi module state of one focuser hub and lets the user choose a network, security
 * mode, password and WEP key index, then push them to the hub. The route's HubID picks the hub
 * from HubStorage.Hubs on every access; OnInitialized connects it if needed and copies its current
 * values into the display properties, which BuildRenderTree renders with two-way bindings for the
 * new settings. Scan asks the hub for a network scan and starts a one-second timer whose handler
 * re-renders the page until the hub reports the scan complete; Dispose detaches that handler. Save
 * and Reset send their commands, disconnect the hub and navigate to the instance settings page,
 * while SetWiFiIP moves to the Wi-Fi IP page.
 */
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using TorriTor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Jalrobex.FocusLynx;

namespace FocusLynx.Alpaca.Pages
{
    /// <summary>
    /// With no route segment HubID keeps its default of 0, so the bare route works on hub 0.
    /// </summary>
    [Route("/wifisetup")]
    [Route("/wifisetup/{HubID:int}")]
    public class WiFiSetup : ComponentBase,IDisposable
    {
        /// <summary>
        /// Used for every exit from the page: Return, SetWiFiIP and the unknown-hub redirect.
        /// </summary>
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        /// <summary>
        /// Backs the three Display helpers at the end of the class, so all user feedback appears as
        /// toasts.
        /// </summary>
        [Inject]
        private IToastService toastService { get; set; }
        /// <summary>
        /// Filled from the int route segment; a non-integer segment does not match either route.
        /// </summary>
        [Parameter]
        public int HubID { get; set; } = 0;


        #region Attributes

        /// <summary>
        /// A System.Timers.Timer with a 1000 ms interval. It is created with the page but only
        /// started by Scan, and its Elapsed handler is attached in OnInitialized. Its ticks arrive
        /// on a thread-pool thread, which is why OnPageRefresh goes through InvokeAsync.
        /// </summary>
        private Timer timer = new Timer(1000);

        /// <summary>
        /// Backing field for SelectedNetwork; the setter writes it only for real network names,
        /// never for the placeholder option.
        /// </summary>
        private string selectedNetwork = string.Empty;

        /// <summary>
        /// The hub that this page is reporting on
        /// </summary>
        private HubRev3 Hub => HubStorage.Hubs.GetValueOrDefault(HubID);

        /// <summary>
        /// Is the hub connected
        /// </summary>
        public bool HubConnected
        {
            // Read from the hub on every call rather than cached, so OnInitialized sees the live
            // connection state.
            get
            {
                return Hub.IsHubConnected;
            }
            // Assignments are discarded; the value always comes from the hub.
            set { }
        }

        /// <summary>
        /// Version Number for the Wi-Fi module firmware.
        /// </summary>
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// Wi-Fi Network Status (Up or Down)
        /// </summary>
        public string WiFiStatus { get; set; }

        /// <summary>
        /// IP Address for the Wi-Fi module.
        /// </summary>
        public string IPAddress { get; set; }

        /// <summary>
        /// Current Wi-Fi network.
        /// </summary>
        public string Network { get; set; }

        /// <summary>
        /// Current Wi-Fi security mode.
        /// </summary>
        public string Security { get; set; }

        /// <summary>
        /// Current Wi-Fi WEP key index.
        /// </summary>
        public int WepKey { get; set; }

        /// <summary>
        /// New Wi-Fi network name (SSID).
        /// </summary>
        public string NewSSID { get; set; }

        /// <summary>
        /// New Wi-Fi security mode
        /// </summary>
        public string NewSecurityMode { get; set; }

        /// <summary>
        /// New Wi-Fi network password.
        /// Contains Wi-Fi Protected Access(WPA) pass phrase or 
        ///Wired Equivalent Privacy (WEP) key,
        /// </summary>
        public string NewPassword { get; set; }

        /// <summary>
        /// New Wi-Fi WEP key index
        /// </summary>
        public int WepKeyIndex { get; set; }

        /// <summary>
        /// List of found networks
        /// </summary>
        public List<WiFiScan> Scans => Hub.FoundNetworks;

        /// <summary>
        /// Currently selected network in the list
        /// </summary>
        public string SelectedNetwork { get { return selectedNetwork; } set { if (value != "--Not A Network--") { selectedNetwork = value; SelectNetwork(); } } }

        /// <summary>
        /// Relays whether running a scan is allowed
        /// </summary>
        public bool DisableScan => !Hub.WiFiScanComplete;

        /// <summary>
        /// Disables the WEP key index selection
        /// </summary>
        public bool DisableWep => NewSecurityMode != "D" && NewSecurityMode != "E";

        /// <summary>
        /// The text displayed by the scan button
        /// </summary>
        public string ScanText
        {
            // Evaluated on each render, so the label switches back from "Scanning" to "Scan" on
            // the first timer refresh after the hub's scan flag turns true.
            get
            {
                if (Hub.WiFiScanComplete == false)
                    return "Scanning";
                else
                    return "Scan";
            }
        }
        #endregion


        /// <summary>
        /// Attempts to dispose of the objects created by the page
        /// </summary>
        public void Dispose()
        {
            //Remove the timer when leaving the page
            timer.Elapsed -= this.OnPageRefresh;
            // Detaching first keeps later ticks from re-rendering a page that has been removed;
            // stopping ends the periodic ticks.
            timer.Stop();
        }

        #region Layout

        /// <summary>
        /// Builds the markup by hand in three fieldsets: module info, current settings and new
        /// settings. Sequence numbers are fixed per call site so the renderer can match frames
        /// between renders; the option loop reuses 75 to 77 for every network, which is allowed
        /// because the same code path emits them each time.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "body");

            //Wi-Fi module information
            builder.OpenElement(1, "fieldset");
            builder.AddMarkupContent(2, "<legend>WiFi Module</legend>");
            builder.OpenElement(3, "div");
            // The grid-container-two class lays out each label div next to its value div, so every
            // row below is a right-aligned label followed by a left-aligned value.
            builder.AddAttribute(4, "class", "grid-container-two");

            builder.AddMarkupContent(5, "<div class=\"grid-item-right\"><span>Firmware Version:</span></div>");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "grid-item-left");
            builder.OpenElement(8, "span");
            // FirmwareVersion, WiFiStatus and the current settings are captured once in
            // OnInitialized and are not refreshed by later renders.
            builder.AddContent(9, FirmwareVersion);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(10, "<div class=\"grid-item-right\"><span>WiFi Status:</span></div>");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "grid-item-left");
            builder.OpenElement(13, "span");
            builder.AddContent(14, WiFiStatus);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(15, "<div class=\"grid-item-right\"><span>Reset Module:</span></div>");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "grid-item-left");
            builder.OpenElement(18, "button");
            // Created with this page as receiver, so the page re-renders after Reset runs,
            // although Reset also navigates away.
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Reset));
            builder.AddAttribute(20, "style", "min-width:12ch; vertical-align:middle;");
            builder.AddContent(21, "Reset");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            //Current Wi-Fi settings
            builder.OpenElement(22, "fieldset");
            builder.AddMarkupContent(23, "<legend>Current WiFi Settings</legend>");
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "grid-container-two");

            builder.AddMarkupContent(26, "<div class=\"grid-item-right\"><span>IP Address:</span></div>");
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "grid-item-left");
            builder.OpenElement(29, "span");
            builder.AddContent(30, IPAddress);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(31, "<div class=\"grid-item-right\"><span>Network:</span></div>");
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "grid-item-left");
            builder.OpenElement(34, "span");
            builder.AddContent(35, Network);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(36, "<div class=\"grid-item-right\"><span>Security:</span></div>");
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "grid-item-left");
            builder.OpenElement(39, "span");
            builder.AddContent(40, Security);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(41, "<div class=\"grid-item-right\"><span>WEP Key Index:</span></div>");
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "grid-item-left");
            builder.OpenElement(44, "span");
            builder.AddContent(45, WepKey);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(46, "<div class=\"grid-item-right\"><span>IP Settings:</span></div>");
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "grid-item-left");
            builder.OpenElement(49, "button");
            // SetWiFiIP checks the module and firmware before navigating, so the button is always
            // enabled and refuses with a warning instead.
            builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SetWiFiIP));
            builder.AddAttribute(51, "style", "min-width:12ch; vertical-align:middle;");
            builder.AddContent(52, "Setup");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            //New Wi-Fi settings
            builder.OpenElement(53, "fieldset");
            builder.AddAttribute(54, "class", "fieldset");
            builder.AddMarkupContent(55, "<legend>New WiFi Settings</legend>");
            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "grid-container-two");

            //Scan button
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "grid-item-right");
            builder.OpenElement(60, "button");
            builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Scan));
            // Bound to DisableScan, so the button is disabled while the hub says a scan is still
            // running; the timer's re-renders re-enable it.
            builder.AddAttribute(62, "disabled", DisableScan);
            builder.AddAttribute(63, "style", "min-width:12ch; vertical-align:middle;");
            builder.AddContent(64, ScanText);
            builder.CloseElement();
            builder.CloseElement();

            //Found networks
            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "grid-item-left");
            builder.OpenElement(67, "select");
            builder.AddAttribute(68, "id", "networks");
            builder.AddAttribute(69, "style", "width:100%;max-width:21ch;");
            // These three calls do what a bind directive would: the value goes out formatted, and
            // onchange writes through the SelectedNetwork setter, which fills NewSSID and
            // NewSecurityMode from the chosen scan entry.
            builder.AddAttribute(70, "value", BindConverter.FormatValue(SelectedNetwork));
            builder.AddAttribute(71, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => SelectedNetwork = value, SelectedNetwork));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(72, "option");
            // This value matches the string the SelectedNetwork setter ignores, so choosing the
            // placeholder leaves the previous selection and the entered fields unchanged.
            builder.AddAttribute(73, "value", "--Not A Network--");
            builder.AddContent(74, "Select a network");
            builder.CloseElement();
            // Scans reads Hub.FoundNetworks on each render, so results that arrive during a scan
            // show up on the timer's refreshes.
            foreach (WiFiScan scan in Scans)
            {
                builder.OpenElement(75, "option");
                // The option value is the SSID itself, which SelectNetwork later matches with
                // FirstOrDefault; two networks with the same name resolve to the first one.
                builder.AddAttribute(76, "value", scan.IndexedNetworkSSID);
                builder.AddContent(77, scan.IndexedNetworkSSID);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(78, "<div class=\"grid-item-right\"><span>Type:</span></div>");
            // Fixed text only; no network type is sent to the hub.
            builder.AddMarkupContent(79, "<div class=\"grid-item-left\"><span>Infrastructure</span></div>");

            //Network name
            builder.AddMarkupContent(80, "<div class=\"grid-item-right\"><span>Name:</span></div>");
            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "grid-item-left");
            builder.OpenElement(83, "input");
            builder.AddAttribute(84, "type", "text");
            builder.AddAttribute(85, "name", "ssid");
            // minlength and maxlength are enforced by the browser only; Save itself rejects
            // nothing but an empty or null name.
            builder.AddAttribute(86, "minlength", "8");
            builder.AddAttribute(87, "maxlength", "64");
            builder.AddAttribute(88, "style", "width:21ch;");
            builder.AddAttribute(89, "value", BindConverter.FormatValue(NewSSID));
            builder.AddAttribute(90, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => NewSSID = value, NewSSID));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            //Security mode
            builder.AddMarkupContent(91, "<div class=\"grid-item-right\"><span>Security:</span></div>");
            builder.OpenElement(92, "div");
            builder.AddAttribute(93, "class", "grid-item-left");
            builder.OpenElement(94, "select");
            builder.AddAttribute(95, "id", "devicetype");
            builder.AddAttribute(96, "style", "width:100%;max-width:21ch;");
            builder.AddAttribute(97, "value", BindConverter.FormatValue(NewSecurityMode));
            // The letters A to E are what Save sends as the security mode, and DisableWep enables
            // the WEP index only for D and E.
            builder.AddAttribute(98, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => NewSecurityMode = value, NewSecurityMode));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(99, "option");
            builder.AddAttribute(100, "value", "A");
            // Each option's label comes from the hub's description of that mode letter, while its
            // value stays the single letter.
            builder.AddContent(101, Hub.GetWiFiMode('A'));
            builder.CloseElement();
            builder.OpenElement(102, "option");
            builder.AddAttribute(103, "value", "B");
            builder.AddContent(104, Hub.GetWiFiMode('B'));
            builder.CloseElement();
            builder.OpenElement(105, "option");
            builder.AddAttribute(106, "value", "C");
            builder.AddContent(107, Hub.GetWiFiMode('C'));
            builder.CloseElement();
            builder.OpenElement(108, "option");
            builder.AddAttribute(109, "value", "D");
            builder.AddContent(110, Hub.GetWiFiMode('D'));
            builder.CloseElement();
            builder.OpenElement(111, "option");
            builder.AddAttribute(112, "value", "E");
            builder.AddContent(113, Hub.GetWiFiMode('E'));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            //Password
            builder.AddMarkupContent(114, "<div class=\"grid-item-right\"><span>Password:</span></div>");
            builder.OpenElement(115, "div");
            builder.AddAttribute(116, "class", "grid-item-left");
            builder.OpenElement(117, "input");
            builder.AddAttribute(118, "type", "text");
            builder.AddAttribute(119, "name", "password");
            // A browser-side limit only; Save checks that a password is present, not its length.
            builder.AddAttribute(120, "maxlength", "16");
            builder.AddAttribute(121, "style", "width:21ch;");
            builder.AddAttribute(122, "value", BindConverter.FormatValue(NewPassword));
            builder.AddAttribute(123, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => NewPassword = value, NewPassword));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            //WEP key index
            builder.AddMarkupContent(124, "<div class=\"grid-item-right\"><span>WEP Index:</span></div>");
            builder.OpenElement(125, "div");
            builder.AddAttribute(126, "class", "grid-item-left");
            builder.OpenElement(127, "select");
            builder.AddAttribute(128, "id", "devicetype");
            builder.AddAttribute(129, "style", "width:100%;max-width:21ch;");
            // Re-evaluated on each render, so changing the security select to D or E enables this
            // list on the next render.
            builder.AddAttribute(130, "disabled", DisableWep);
            builder.AddAttribute(131, "value", BindConverter.FormatValue(WepKeyIndex));
            // The int binder parses the option value, so choosing "2" stores 2 in WepKeyIndex.
            builder.AddAttribute(132, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => WepKeyIndex = value, WepKeyIndex));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(133, "option");
            builder.AddAttribute(134, "value", "0");
            builder.AddContent(135, "0");
            builder.CloseElement();
            builder.OpenElement(136, "option");
            builder.AddAttribute(137, "value", "1");
            builder.AddContent(138, "1");
            builder.CloseElement();
            builder.OpenElement(139, "option");
            builder.AddAttribute(140, "value", "2");
            builder.AddContent(141, "2");
            builder.CloseElement();
            builder.OpenElement(142, "option");
            builder.AddAttribute(143, "value", "3");
            builder.AddContent(144, "3");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            //Cancel and Save buttons
            builder.OpenElement(145, "div");
            builder.AddAttribute(146, "class", "grid-item-left");
            builder.OpenElement(147, "button");
            // Cancel just leaves through Return; nothing entered on the page is sent.
            builder.AddAttribute(148, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Return));
            builder.AddAttribute(149, "style", "min-width:12ch; vertical-align:middle;");
            builder.AddContent(150, "Cancel");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(151, "div");
            builder.AddAttribute(152, "class", "grid-item-right");
            builder.OpenElement(153, "button");
            builder.AddAttribute(154, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            builder.AddAttribute(155, "style", "min-width:12ch; vertical-align:middle;");
            builder.AddContent(156, "Save");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Connects the hub if needed, then copies its Wi-Fi values into the page. Any exception
        /// here, including one from a hub that is not in storage, is shown as a toast and the page
        /// returns to the instance settings page.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                if (!HubConnected)
                    Hub.ConnectHub();

                // These values are a snapshot taken once when the page initialises.
                FirmwareVersion = Hub.WiFiFirmwareVersion.ToString();
                WiFiStatus = Hub.WiFiStatus;
                IPAddress = Hub.WiFiIPAddress.ToString();
                Network = Hub.WiFiNetworkSSID;

                try
                {
                    // The hub's security mode string is reduced to its first letter for the
                    // description; an empty or null string throws here and the label for mode 'A'
                    // is used instead.
                    Security = Hub.GetWiFiMode(Hub.WiFiNetworkSecurityMode[0]);
                }
                catch
                {
                    Security = Hub.GetWiFiMode('A');
                }

                WepKey = Hub.WiFiNetworkWepKeyIndex;
                // The full mode string is kept so the security select starts on the current mode;
                // Save later uses only its first character.
                NewSecurityMode = Hub.WiFiNetworkSecurityMode;

                //Set the event for refreshing the page layout if a scan takes place
                timer.Elapsed += this.OnPageRefresh;
                // AutoReset keeps the timer ticking every second once Scan starts it, until
                // OnPageRefresh stops it on scan completion.
                timer.AutoReset = true;

                base.OnInitialized();
            }
            catch (Exception ex)
            {
                DisplayError(ex.Message);
                // An initialisation failure leaves the page at once, so the form is never used
                // with a hub that could not be read.
                Return();
            }
        }


        /// <summary>
        /// Runs after every render, not only the first: if HubID is not a known hub, the user is
        /// warned and sent to hub 0's instance settings.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            if (HubStorage.Hubs.ContainsKey(HubID) == false)
            {
                DisplayError("Unknown hub requested, redirecting to default");
                NavigationManager.NavigateTo("/instancesettings/0");
            }
            base.OnAfterRender(firstRender);
        }

        #endregion

        #region Actions

        /// <summary>
        /// Refreshes the page while a Wi-Fi scan is in progress and stops once it completes
        /// </summary>
        private void OnPageRefresh(Object source, ElapsedEventArgs e)
        {
            try
            {
                // Elapsed fires on a thread-pool thread, and StateHasChanged must run on the
                // renderer's context, so the work is posted through InvokeAsync. Both try blocks
                // discard exceptions so a failed refresh does not stop later ticks from being
                // handled.
                base.InvokeAsync(() =>
                {
                    try
                    {
                        //Update the page
                        StateHasChanged();

                        //Stop if its complete
                        if (Hub.WiFiScanComplete == true)
                            timer.Stop();
                    }
                    catch (Exception)
                    {

                    }
                });
            }
            catch
            {
            } // try-catch
        }

        /// <summary>
        /// Redirects to the WiFiIP page
        /// </summary>
        public void SetWiFiIP()
        {
            // Requires both an attached module and firmware of at least 2.2.0; for example
            // firmware 2.1.5 gets the warning, while 2.2.0 or 2.3.1 opens the IP page.
            if (Hub.WiFiModuleAttached && Hub.WiFiFirmwareVersion >= new Version("2.2.0"))
            {
                // A relative address, resolved against the app's base URI like the other
                // navigation targets on this page.
                NavigationManager.NavigateTo(string.Format("wifiip/{0}", HubID));
            }
            else
            {
                DisplayWarning("The WiFi module must be installed and be a Generation 2 board in order to change the IP settings.");
            }
        }

        /// <summary>
        /// Loads the selected network and configures settings
        /// </summary>
        public void SelectNetwork()
        {
            // Looks the selection up by SSID; if no scan entry matches, NewSSID and
            // NewSecurityMode keep their current values.
            WiFiScan network = Scans.FirstOrDefault(s => s.IndexedNetworkSSID == SelectedNetwork);

            if (network is not null)
            {
                NewSSID = network.IndexedNetworkSSID;
                // The scan's security mode is converted by the hub and turned into a string so the
                // security select can show the matching letter option.
                NewSecurityMode = Hub.GetScanSecurityMode(network.IndexedNetworkSecurityMode).ToString();
            }
        }

        /// <summary>
        /// Restore Wi-Fi default settings.
        /// </summary>
        public void Reset()
        {
            try
            {
                // An error from the reset is shown in place of the success message, and the rest of
                // the method still runs.
                Hub.WiFiResetDefaults();
                DisplaySuccess("Wi-Fi network information reset. If you wish to connect to the default Wi-Fi network, wait approximately 30 seconds for the focuser hub to reconfigure itself, then use the change the connection settings to reconnect to the hub.");
            }
            catch (Exception ex)
            {
                DisplayError(ex.Message);
            }

            // The disconnect is attempted whether or not the reset above succeeded.
            try
            {
                try
                {
                    Hub.DisconnectHub();
                }
                catch (Exception ex)
                {
                    // Shown as an error; Return still runs through the finally block.
                    DisplayError("Error Disconnecting While Resetting. " + ex.Message);
                }
            }
            finally
            {
                // The finally block makes the page navigate away even when the disconnect fails.
                Return();
            }
        }

        /// <summary>
        /// Initiates a scan for available Wi-Fi networks
        /// </summary>
        public void Scan()
        {
            // Checks in order that the hub is connected, the module is attached and no scan is
            // running; each failed check only shows a warning.
            try
            {
                if (Hub.IsHubConnected)
                {
                    if (Hub.WiFiModuleAttached)
                    {
                        if (Hub.WiFiScanComplete)
                        {
                            Hub.PerformWiFiScan();
                            // The timer starts only after the scan request returns without
                            // throwing, so a failed request leaves the page without periodic
                            // refreshes.
                            timer.Start();
                        }
                        else
                            DisplayWarning("A network scan is in progress.");
                    }
                    else
                        DisplayWarning("The WiFi module must be attached in order to use this tool.");
                }
                else
                    DisplayWarning("The Focuser must be connected in order to use this tool. Please close this form and reconnect to your focuser.");

            }
            catch (Exception ex)
            {
                DisplayError(ex.Message);
            }
        }

        /// <summary>
        /// Leaves the page
        /// </summary>
        private void Return()
        {
            // Relative address, so the user goes back to the settings page of the same hub.
            NavigationManager.NavigateTo(string.Format("instancesettings/{0}", HubID));
        }

        /// <summary>
        /// Applies the network settings
        /// </summary>
        private void Save()
        {
            // Validates the form, then sends SSID, security mode, key and WEP index in that order,
            // pushes the changes and disconnects. Any exception that reaches the outer catch is
            // shown as an error toast, and the page stays open with the entered values.
            try
            {
                //required to change network
                if (NewSSID == string.Empty || NewSSID == null)
                {
                    DisplayWarning("You need to set the network name (SSID)");
                    return;
                }

                // Mode 'A' is the only one that needs no password; any other letter with an empty
                // or null password stops here. An empty or null NewSecurityMode throws on the
                // index and ends up in the outer catch as an error toast.
                if ((NewSecurityMode[0] != 'A') && ((NewPassword == string.Empty) || (NewPassword == null)))
                {
                    DisplayWarning("If your wireless network has WPA or WEP security, you must input a Security Key before applying your changes.");
                    return;
                }

                //Set Network 
                try
                {
                    // A failed SSID is reported and nothing else is sent, so the hub does not get
                    // a security mode for an unchanged network.
                    Hub.SetWiFiNetworkSSID(NewSSID);
                }
                catch (Exception ex)
                {
                    DisplayError(ex.Message);
                    return;
                }


                // Security mode must be set first
                char mode = NewSecurityMode[0];
                Hub.SetWiFiNetworkSecurityMode(mode.ToString());

                // The key is sent only for secured modes, after the mode it belongs to.
                if (mode != 'A') try
                    {
                        Hub.SetWiFiNetworkSecurityKey(NewPassword);
                    }
                    catch (ApplicationException)
                    {
                        // Any exception from setting the key goes to the outer catch, so the WEP
                        // index, push and disconnect are skipped.
                        throw;
                    }


                // Set the WEP key index (optional).
                if (!DisableWep)
                {
                    // Only sent for modes D and E, matching when the WEP index select is enabled.
                    Hub.SetWiFiNetworkWepKeyIndex(WepKeyIndex);
                }

                // Sent after every individual setting, so all the new values go out together.
                Hub.WiFiPushChanges();

                try
                {
                    Hub.DisconnectHub();
                }
                catch (Exception ex)
                {
                    // The outer catch shows only this wrapper's message, so the toast reads "Error
                    // Disconnecting While Applying Changes" rather than the inner error text.
                    throw new ApplicationException("Error Disconnecting While Applying Changes", ex);
                }

                DisplaySuccess("Wi-Fi network information updated. Wait approximately 30 seconds for the focuser hub to reconfigure itself, then use the change the connection settings to reconnect to the hub.");

                // Reached only when every step succeeded; on any error the page stays open so the
                // user can correct and retry.
                Return();
            }
            catch (Exception ex)
            {
                DisplayError(ex.Message);
            }
        }

        #endregion

        #region Messages

        /// <summary>
        /// Displays the specified error message
        /// </summary>
        private void DisplayError(string message)
        {
            // Shown as an error toast through the injected Blazored toast service.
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
