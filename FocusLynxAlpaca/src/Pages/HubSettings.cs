/*
 * Lets the user manage one hub, chosen by the HubID route value, which stays 0 on the bare
 * /instancesettings route. The user picks serial, wired or WiFi along with a port or address,
 * connects or disconnects, sets LED brightness and opens further configuration pages. UI choices
 * live in a locked string dictionary, keyed by setting name plus HubID. The hub object itself is
 * looked up in HubStorage.Hubs on every access. SetParametersAsync fills the choices from the hub,
 * and Connect writes them back to the hub before calling ConnectHub. A 100 ms timer polls the
 * connection state and asks for a re-render through InvokeAsync when it changes; Dispose unhooks
 * that timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Jalrobex.FocusLynx;
using Blazored.Toast.Services;
using Blazored.Toast;
using FocusLynx.Alpaca.Data;

namespace FocusLynx.Alpaca.Pages
{
    /// <summary>
    /// https://docs.microsoft.com/en-us/aspnet/core/blazor/components/component-params?view=aspnetcore-5.0
    /// </summary>
    [Route("/instancesettings/{HubID:int}")]
    [Route("/instancesettings")]
    public class HubSettings : ComponentBase, IDisposable 
    {
        /// <summary>
        /// Builds three fieldsets: connection, hub settings and focuser settings. The disabled
        /// flags work as a pair. While the hub is connected or connecting, the connection inputs
        /// are locked, and the hub and focuser buttons unlock only once connected.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "body");
            builder.OpenElement(1, "fieldset");
            builder.AddMarkupContent(2, "<legend>Connection</legend>\n        ");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "grid-container-two");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "grid-item-left");
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "id", "circle");
            // The dot's colour comes from ConnectionColor, and clicking the dot runs the same
            // handler as the button beside it.
            builder.AddAttribute(9, "style", "background-color:" + ConnectionColor + ";  vertical-align:middle;");
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConnectOrDisconnect));
            builder.AddAttribute(11, "class", "dot");
            // ConnectOrDisconnect itself returns early while DuringConnect is set, so a click on
            // the dot during a connect is ignored either way.
            builder.AddAttribute(12, "disabled", DuringConnect);
            builder.CloseElement();
            builder.AddMarkupContent(13, "\n                ");
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConnectOrDisconnect));
            builder.AddAttribute(16, "style", "min-width:9ch; vertical-align:middle;");
            builder.AddAttribute(17, "class", "button-100");
            builder.AddAttribute(18, "disabled", DuringConnect);
            builder.AddContent(19, ConnectText);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(20, "\n            ");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "grid-item-left");
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "grid-container-one");

            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "grid-item-left");
            builder.OpenElement(27, "input");
            builder.AddAttribute(28, "type", "checkbox");
            // All three checkboxes share a per-hub name, but they are not radios. They act as
            // exclusive because each getter compares against the single ConnectionMethod, so
            // ticking one sets the method and the re-render unticks the other two.
            builder.AddAttribute(29, "name", ConnectionMethodGroup);
            builder.AddAttribute(30, "disabled", DisableConnection);
            builder.AddAttribute(31, "checked", BindConverter.FormatValue(Serial));
            // The binder passes the new bool to the Serial setter, which ignores it. Any change to
            // this box therefore selects serial.
            builder.AddAttribute(32, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => Serial = value, Serial));
            // Tells the renderer that the browser changes "checked" itself, so the binding can
            // track the value the user set.
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(33, "\n                        ");
            builder.AddMarkupContent(34, "<label for=\"serial\">Serial Port:</label>\n                        ");
            builder.OpenElement(35, "select");
            builder.AddAttribute(36, "width", "200px");
            builder.AddAttribute(37, "disabled", DisableConnection);
            builder.AddAttribute(38, "value", BindConverter.FormatValue(SelectedComPort));
            builder.AddAttribute(39, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => SelectedComPort = value, SelectedComPort));
            builder.SetUpdatesAttributeName("value");
            foreach (string port in ComPorts)
            {
                // Ports whose name contains ttyAMA0 are left out of the dropdown only; ComPorts
                // still includes them.
                if (!port.Contains("ttyAMA0"))
                {
                    builder.OpenElement(40, "option");
                    builder.AddAttribute(41, "value", port);
                    builder.AddContent(42, port);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(43, "\n\n                    ");

            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "grid-item-left");
            builder.AddAttribute(46, "disabled", DisableConnection);
            builder.OpenElement(47, "input");
            builder.AddAttribute(48, "type", "checkbox");
            builder.AddAttribute(49, "name", ConnectionMethodGroup);
            builder.AddAttribute(50, "disabled", DisableConnection);
            builder.AddAttribute(51, "checked", BindConverter.FormatValue(Ethernet));
            builder.AddAttribute(52, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => Ethernet = value, Ethernet));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(53, "\n                        ");
            builder.AddMarkupContent(54, "<label for=\"ethernet\">Wired IP:</label>\n                        ");
            builder.OpenElement(55, "select");
            builder.AddAttribute(56, "width", "200px");
            builder.AddAttribute(57, "disabled", DisableConnection);
            builder.AddAttribute(58, "value", BindConverter.FormatValue(SelectedEthernet));
            builder.AddAttribute(59, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => SelectedEthernet = value, SelectedEthernet));
            builder.SetUpdatesAttributeName("value");
            foreach (string ip in EthernetIPs)
            {
                builder.OpenElement(60, "option");
                builder.AddAttribute(61, "value", ip);
                builder.AddContent(62, ip);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(63, "\n\n                    ");

            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "grid-item-left");
            builder.OpenElement(66, "input");
            builder.AddAttribute(67, "type", "checkbox");
            builder.AddAttribute(68, "name", ConnectionMethodGroup);
            builder.AddAttribute(69, "disabled", DisableConnection);
            builder.AddAttribute(70, "checked", BindConverter.FormatValue(WiFi));
            builder.AddAttribute(71, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => WiFi = value, WiFi));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(72, "\n                        ");
            builder.AddMarkupContent(73, "<label for=\"wifi\">WiFi IP:</label>\n                        ");
            builder.OpenElement(74, "select");
            builder.AddAttribute(75, "width", "200px");
            builder.AddAttribute(76, "disabled", DisableConnection);
            builder.AddAttribute(77, "value", BindConverter.FormatValue(SelectedWiFi));
            builder.AddAttribute(78, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => SelectedWiFi = value, SelectedWiFi));
            builder.SetUpdatesAttributeName("value");
            foreach (string ip in WiFiIPs)
            {
                builder.OpenElement(79, "option");
                builder.AddAttribute(80, "value", ip);
                builder.AddContent(81, ip);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(82, "\n\n                    ");

            builder.OpenElement(83, "div");
            builder.AddAttribute(84, "class", "grid-item-left");
            builder.OpenElement(85, "button");
            builder.AddAttribute(86, "id", "refresh");
            builder.AddAttribute(87, "type", "button");
            // Refresh runs a network search and then redraws the page, which re-reads the address
            // lists.
            builder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Refresh));
            builder.AddAttribute(89, "class", "button-100");
            builder.AddAttribute(90, "disabled", DisableConnection);
            builder.AddContent(91, "Refresh");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(92, "\n\n    ");

            builder.OpenElement(93, "fieldset");
            builder.AddMarkupContent(94, "<legend>Hub Settings</legend>\n        ");
            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "class", "grid-container-two");
            builder.OpenElement(97, "div");
            builder.AddAttribute(98, "class", "grid-item-left");
            builder.OpenElement(99, "button");
            builder.AddAttribute(100, "id", "wiredip");
            builder.AddAttribute(101, "type", "button");
            builder.AddAttribute(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavWired));
            // Disabled while disconnected or when the hub's controller reports no Ethernet
            // support.
            builder.AddAttribute(103, "disabled", WiredConfigDisabled);
            builder.AddAttribute(104, "class", "button-140");
            builder.AddContent(105, "Wired IP Config");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(106, "\n            ");
            builder.OpenElement(107, "div");
            builder.AddAttribute(108, "class", "grid-item-right");
            builder.AddMarkupContent(109, "<span>LED:</span>\n                ");
            builder.OpenElement(110, "input");
            builder.AddAttribute(111, "type", "range");
            builder.AddAttribute(112, "min", "0");
            // The browser fires the range input's change event when the user releases the slider,
            // so the LED setter runs once per adjustment, not while dragging.
            builder.AddAttribute(113, "max", "99");
            builder.AddAttribute(114, "class", "slider");
            builder.AddAttribute(115, "id", "myRange");
            builder.AddAttribute(116, "value", BindConverter.FormatValue(LEDSettings));
            builder.AddAttribute(117, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => LEDSettings = value, LEDSettings));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(118, "\n\n            ");
            builder.OpenElement(119, "div");
            builder.AddAttribute(120, "class", "grid-item-left");
            builder.OpenElement(121, "button");
            builder.AddAttribute(122, "id", "wifiip");
            builder.AddAttribute(123, "type", "button");
            builder.AddAttribute(124, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavWiFi));
            builder.AddAttribute(125, "disabled", WiFiConfigDisabled);
            builder.AddAttribute(126, "class", "button-140");
            builder.AddContent(127, "WiFi Config");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(128, "\n            ");
            builder.OpenElement(129, "div");
            builder.AddAttribute(130, "class", "grid-item-right");
            builder.AddMarkupContent(131, "<span>Firmware Version:</span>\n                ");
            builder.OpenElement(132, "span");
            // Shows "?" until a hub is connected.
            builder.AddContent(133, FirmwareVersion);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(134, "\n\n    ");

            builder.OpenElement(135, "fieldset");
            builder.AddMarkupContent(136, "<legend>Focuser Settings</legend>\n        ");
            builder.OpenElement(137, "div");
            builder.AddAttribute(138, "class", "grid-container-two");
            builder.OpenElement(139, "div");
            builder.AddAttribute(140, "class", "grid-item-left");
            builder.OpenElement(141, "button");
            builder.AddAttribute(142, "id", "focuser1settings");
            builder.AddAttribute(143, "type", "button");
            builder.AddAttribute(144, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavFocuser1));
            // Focuser 1 needs only a connection. Focuser 2 also needs the controller to report
            // focuser 2 support.
            builder.AddAttribute(145, "disabled", DisableDisconnection);
            builder.AddAttribute(146, "class", "button-140");
            builder.AddContent(147, "Setup Focuser 1");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(148, "\n            ");
            builder.OpenElement(149, "div");
            builder.AddAttribute(150, "class", "grid-item-right");
            builder.OpenElement(151, "button");
            builder.AddAttribute(152, "id", "focuser2settings");
            builder.AddAttribute(153, "type", "button");
            builder.AddAttribute(154, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavFocuser2));
            builder.AddAttribute(155, "disabled", Focuser2SettingsDisabled);
            builder.AddAttribute(156, "class", "button-140");
            builder.AddContent(157, "Setup Focuser 2");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Bound from the route segment, which the :int constraint limits to integers.
        /// </summary>
        [Parameter]
        public int HubID { get; set; }
        /// <summary>
        /// The name is unique per hub: HubID 3 gives "connection_method3".
        /// </summary>
        public string ConnectionMethodGroup { get => "connection_method" + HubID.ToString(); } 

        /// <summary>
        /// Holds this page's UI state as strings, keyed by name plus HubID, such as
        /// "SelectedWiFi2". Both UI handlers and the timer thread read and write it.
        /// </summary>
        private Dictionary<string, string> settings = new Dictionary<string, string>();

        public string GetSetting(string key)
        {
            // A missing key reads as an empty string rather than throwing, which the parsing
            // properties rely on. The refresh timer writes from its own thread, hence the lock.
            lock (settings)
            {
                if (!settings.ContainsKey(key))
                    return string.Empty;

                return settings[key];
            }
        }

        /// <summary>
        /// Adds a missing key or overwrites an existing one, so the last write wins. The lock
        /// matches the one in GetSetting.
        /// </summary>
        public void SetSetting(string key, string value)
        {
            lock (settings)
            {
                if (!settings.ContainsKey(key))
                    settings.Add(key, value);

                else settings[key] = value;
            }
        }

        /// <summary>
        /// Stored as the enum member's name. If the key is missing or the text does not parse,
        /// TryParse leaves cm at the enum's default (zero) value, and that value is returned.
        /// </summary>
        private TorriTor.ConnectionMethods ConnectionMethod
        {
            get
            {
                TorriTor.ConnectionMethods cm;
                Enum.TryParse(GetSetting("ConnectionMethod" + HubID.ToString()), out cm);
                return cm; 
            } 
            set 
            { 
                SetSetting("ConnectionMethod" + HubID.ToString(), value.ToString()); 
            }
        }

        //We take care of whether or not the serial, ethernet and IP address's should be checked here
        //We also set the saved IP Address and the Selected Ethernet and Selected Serial
        //This prevents these values from being updated to something else the next time 
        //the Refresh is calle.d
        public bool Serial 
        { 
            get 
            {
                return ConnectionMethod == TorriTor.ConnectionMethods.Serial; 
            } 
            set 
            {
                ConnectionMethod = TorriTor.ConnectionMethods.Serial;
                // Prefer the hub's saved port if it is still listed, else the first one; with an
                // empty list the selection stays as it was.
                if (ComPorts.Contains(Hub.COMPortName))
                    SelectedComPort = Hub.COMPortName;

                else if (ComPorts.Length > 0)
                    SelectedComPort = ComPorts[0];
            }
        }
        /// <summary>
        /// Works like Serial, but the preferred entry is the hub's SavedIPAddress rather than its
        /// port name.
        /// </summary>
        public bool Ethernet 
        { 
            get
            {
                return ConnectionMethod == TorriTor.ConnectionMethods.WiredEthernet;
            } 
            set 
            {
                ConnectionMethod = TorriTor.ConnectionMethods.WiredEthernet;
                // The hub keeps one SavedIPAddress for both wired and WiFi. It is preferred in
                // whichever of the two lists contains it.
                if (EthernetIPs.Contains(Hub.SavedIPAddress))
                    SelectedEthernet = Hub.SavedIPAddress;

                else if (EthernetIPs.Length > 0)
                    SelectedEthernet = EthernetIPs[0];
            }
        }
        public bool WiFi 
        {
            get
            {
                return ConnectionMethod == TorriTor.ConnectionMethods.WiFi;
            }
            set
            {
                ConnectionMethod = TorriTor.ConnectionMethods.WiFi;
                if (WiFiIPs.Contains(Hub.SavedIPAddress))
                    SelectedWiFi = Hub.SavedIPAddress;

                else if (WiFiIPs.Length > 0)
                    SelectedWiFi = WiFiIPs[0];
            }
        }

        /// <summary>
        /// Returns true while disconnected; otherwise the button is disabled when the controller
        /// lacks Ethernet support.
        /// </summary>
        public bool WiredConfigDisabled
        {
            get
            {
                if (DisableDisconnection)
                    return true;

                return !Hub.HubController.SupportsEthernet;
            }
        }
        /// <summary>
        /// Returns true while disconnected; otherwise the button is disabled when the controller
        /// lacks WiFi support.
        /// </summary>
        public bool WiFiConfigDisabled
        {
            get
            {
                if (DisableDisconnection)
                    return true;

                return !Hub.HubController.SupportsWiFi;
            }
        }

        /// <summary>
        /// Returns true while disconnected; otherwise the button is disabled when the controller
        /// lacks a second focuser.
        /// </summary>
        public bool Focuser2SettingsDisabled
        {
            get
            {

                if (DisableDisconnection)
                    return true;

                return !Hub.HubController.SupportsFocuser2;
            }
        }

        /// <summary>
        /// Reads as an empty string until SetParametersAsync or the Serial setter stores a port for
        /// this hub.
        /// </summary>
        public string SelectedComPort
        {
            get
            {
                return GetSetting("SelectedComPort" + HubID.ToString());
            }
            set
            {
                SetSetting("SelectedComPort" + HubID.ToString(), value);
            }
        }
        public string SelectedEthernet
        {
            get
            {
                return GetSetting("SelectedEthernet" + HubID.ToString());
            }
            set
            {
                SetSetting("SelectedEthernet" + HubID.ToString(), value);
            }
        }
        public string SelectedWiFi
        {
            get
            {
                return GetSetting("SelectedWiFi" + HubID.ToString());
            }
            set
            {
                SetSetting("SelectedWiFi" + HubID.ToString(), value);
            }
        }
       
        /// <summary>
        /// Red means connected. Gray covers both disconnected and a connect still in progress.
        /// </summary>
        public string ConnectionColor
        {
            get
            {
                if (HubConnected)
                    return "red";

                return "gray";
            }
        }
        /// <summary>
        /// The state is always read live from the hub, and the setter stores nothing.
        /// </summary>
        public bool HubConnected 
        { 
            get
            {
                return Hub.IsHubConnected;
            }
            set
            {

            }
        }
        /// <summary>
        /// The connected check comes first, so during a disconnect (DuringConnect set, still
        /// connected) the text stays "Disconnect". Only a connect in progress shows "Connecting".
        /// </summary>
        public string ConnectText
        {
            get
            {
                if (HubConnected)
                    return "Disconnect";

                if (DuringConnect)
                {
                    return "Connecting";
                }
                    return "Connect";
            }
            
        }
        /// <summary>
        /// Locks the connection inputs while connected or while a connect or disconnect runs.
        /// </summary>
        public bool DisableConnection
        {
            get
            {
                return HubConnected || DuringConnect;
            }
        }
        public bool DisableDisconnection
        {
            get
            {
                return !HubConnected;
            }
        }

        /// <summary>
        /// Stored as the text of bool.ToString, such as "True", and read back with bool.Parse. A
        /// missing value reads as false, so on the first timer tick a connected hub counts as a
        /// change.
        /// </summary>
        private bool LastConnectionState
        {
            get
            {
                string val = GetSetting("LastConnectionState" + HubID.ToString());

                if (val == string.Empty)
                    return false;

                return bool.Parse(val);
            }
            set
            {
                SetSetting("LastConnectionState" + HubID.ToString(), value.ToString());
            }
        }

        /// <summary>
        /// Reads 0 while disconnected. The setter writes to the hub only when connected and the
        /// value differs, and hub errors become an error toast instead of escaping the binder.
        /// </summary>
        public int LEDSettings 
        { 
            get
            {
                if (HubConnected)
                    return Hub.LedBrightness;
          
                return 0;
            } 
            set
            {
                try
                {
                    if (HubConnected)
                    {
                        if (Hub.LedBrightness != value)
                        {
                            Hub.SetLEDBrightness(value);
                        }

                    }
                }
                catch (Exception ex)
                {
                    DisplayError(ex.Message);
                }
            } 
        }

        public string FirmwareVersion
        {
            get
            {
                if (HubConnected)
                    return Hub.FirmwareVersion.ToString();

                return "?";
            }
        }

        /// <summary>
        /// Set by ConnectOrDisconnect for the whole worker task and cleared in its finally block.
        /// </summary>
        public bool DuringConnect { get; set; } = false;

        /// <summary>
        /// Undoes what OnInitialized set up by removing the handler and stopping the timer.
        /// </summary>
        public void Dispose()
        {
            timer.Elapsed -= OnPageRefresh;
            timer.Stop();
        }

        /// <summary>
        /// With AutoReset set, Elapsed fires every 100 ms on a thread-pool thread until Dispose
        /// stops it.
        /// </summary>
        protected override void OnInitialized()
        {
            timer.Elapsed += OnPageRefresh;
            timer.AutoReset = true;
            timer.Enabled = true;
            base.OnInitialized();
        }

        /// <summary>
        /// Runs after every render. An id missing from HubStorage.Hubs shows an error toast and
        /// navigates to hub 0 without a forced reload.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            if (!HubStorage.Hubs.ContainsKey(HubID))
            {
                DisplayError("Unknown Hub Requested, redirecting to default");
                NavigationManager.NavigateTo("/instancesettings/0", false);
            }

            base.OnAfterRender(firstRender);
        }

        /// <summary>
        /// Compares the live state with the last recorded one and re-renders only on a change. For
        /// example, if the hub drops, false differs from the stored true, so false is stored and
        /// the page redraws once. StateHasChanged goes through InvokeAsync because this runs off
        /// the renderer's thread. Any exception is swallowed so the timer keeps running.
        /// </summary>
        void OnPageRefresh(Object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {

                if (LastConnectionState != HubConnected)
                {
                    LastConnectionState = HubConnected;
                    InvokeAsync(() =>
                    {
                        StateHasChanged();
                    });
                }

            }
            catch { }
        }

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            // The base call assigns HubID first, so the Hub lookups below use the new route value.
            await base.SetParametersAsync(parameters);

            // Runs every time parameters are set, such as when moving to another hub id. It
            // replaces the page's choices with the hub's saved port and address, or the first list
            // entry, and then copies the hub's connection method.
            if (ComPorts.Contains(Hub.COMPortName))
                SelectedComPort = Hub.COMPortName;

            else if (ComPorts.Length > 0)
                SelectedComPort = ComPorts[0];

            if (EthernetIPs.Contains(Hub.SavedIPAddress))
                SelectedEthernet = Hub.SavedIPAddress;

            else if (EthernetIPs.Length > 0)
                SelectedEthernet = EthernetIPs[0];

            if (WiFiIPs.Contains(Hub.SavedIPAddress))
                SelectedWiFi = Hub.SavedIPAddress;

            else if (WiFiIPs.Length > 0)
                SelectedWiFi = WiFiIPs[0];



            ConnectionMethod = Hub.ConnectionMethod;
        }

        /// <summary>
        /// Sorted alphabetically and rebuilt as a new array on every access.
        /// </summary>
        public string[] ComPorts
        {
            get
            {
                return Hub.AvailibleSerialPorts.OrderBy(o => o).ToArray();
            }
        }

        /// <summary>
        /// Kept in the hub's own order and copied into a new array on every access.
        /// </summary>
        public string[] EthernetIPs
        {
            get
            {
                return Hub.AvailibleEthernetIPs.ToArray();
            }
        }

        public string[] WiFiIPs
        {
            get
            {
                return Hub.AvailibleWiFiIPs.ToArray();
            }
        }

        /// <summary>
        /// Looked up again on each access, so every property reads whichever hub is stored under
        /// the current HubID.
        /// </summary>
        private TorriTor.HubRev3 Hub
        {
            get
            {
                // An unknown id gives the first hub, whose values the page shows until the
                // redirect happens.
                return HubStorage.Hubs.GetValueOrDefault(HubID);
            }
        }

        public async Task ConnectOrDisconnect()
        {
            // A click while a connect or disconnect is still running is ignored.
            if (DuringConnect) return;
            try
            {
                // Connecting runs on a worker thread so the UI is not blocked; the flag is set
                // before it starts, so the buttons are disabled meanwhile.
                DuringConnect = true;
                // The connect or disconnect runs on a worker thread. Connect and Disconnect show
                // their own errors as toasts, and the outer catch reports anything else.
                await Task.Run(() =>
                {
                    if (HubConnected)
                        Disconnect();

                    else Connect();

                });
            }
            catch (Exception ex)
            {
                DisplayError(ex.Message);
            }
            finally
            {
                // Cleared even after an error, so the buttons unlock when the handler finishes and
                // the page redraws.
                DuringConnect = false;
            }
        }
        /// <summary>
        /// Copies the page's choice into the hub before connecting. The serial port is copied even
        /// when empty. For the IP methods, only a non-empty selection replaces SavedIPAddress, so
        /// with no address listed the hub keeps its previous one.
        /// </summary>
        private void Connect()
        {
            Hub.ConnectionMethod = ConnectionMethod;

            if (ConnectionMethod == TorriTor.ConnectionMethods.Serial)
                Hub.COMPortName = SelectedComPort;

            else if (ConnectionMethod == TorriTor.ConnectionMethods.WiFi)
            {
                if (SelectedWiFi != string.Empty && SelectedWiFi != null)
                    Hub.SavedIPAddress = SelectedWiFi;
            }

            else if (ConnectionMethod == TorriTor.ConnectionMethods.WiredEthernet)
            {
                if (SelectedEthernet != string.Empty && SelectedEthernet != null)
                    Hub.SavedIPAddress = SelectedEthernet;
            }

            try
            {
                // An already connected hub is left alone. The menu refresh is signalled only when
                // ConnectHub returns without throwing.
                if (!Hub.IsHubConnected)
                {
                    Hub.ConnectHub();
                    menuRefresh.Changed();
                }
            }
            catch (Exception ex)
            {
                DisplayError("Error connecting. Message is: " + ex.Message);
            }
        }

        /// <summary>
        /// Any failure becomes an error toast, and the hub's state is left as it is.
        /// </summary>
        private void Disconnect()
        {
            try
            {
                Hub.DisconnectHub();
            }
            catch (Exception ex)
            {
                DisplayError(ex.Message);
            }
        }

        /// <summary>
        /// The handler is synchronous, so Thread.Sleep holds the thread handling the click for 2000
        /// ms. The redraw then re-reads the port and address lists.
        /// </summary>
        private void Refresh()
        {
            try
            {
                NetworkDiscovery.Search();
            }
            catch (Exception ex)
            {
                DisplayError(ex.Message);
            }
            //Wait 2 seconds
            System.Threading.Thread.Sleep(2000);

            StateHasChanged();
        }

        [Inject]
        private MenuRefreshService menuRefresh { get; set; }
        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private IToastService toastService { get; set; }

        /// <summary>
        /// Each hub owns two focuser ids, HubID*2 and HubID*2+1. Hub 3, for example, maps to
        /// focusers 6 and 7. The path is relative, so it resolves against the app's base address.
        /// </summary>
        private void NavFocuser1()
        {
            NavigationManager.NavigateTo(string.Format("focusersettings/{0}", HubID * 2), false);
        }

        private void NavFocuser2()
        {
            NavigationManager.NavigateTo(string.Format("focusersettings/{0}", (HubID * 2) + 1), false);
        }

        private void NavWired()
        {
            NavigationManager.NavigateTo(string.Format("wiredip/{0}", HubID), false);
        }

        /// <summary>
        /// The button only needs WiFi support. Whether the module is physically attached is checked
        /// here, and a warning toast is shown instead of navigating.
        /// </summary>
        private void NavWiFi()
        {
            if (Hub.WiFiModuleAttached)
                NavigationManager.NavigateTo(string.Format("wifisetup/{0}", HubID), false);
            else
                DisplayWarning("The WiFi module must be attached in order for it to be configured.");
        }

        /// <summary>
        /// The toast is shown with an empty heading, so only the message text appears.
        /// </summary>
        private void DisplayError(string error)
        {
            toastService.ShowError(error, "");
        }

        private void DisplayWarning(string message)
        {
            toastService.ShowWarning(message, "");
        }


        private List<string> InstancedCOMPort = new List<string>();


        /// <summary>
        /// Each page instance creates its own timer at a 100 ms interval. It starts in
        /// OnInitialized and stops in Dispose.
        /// </summary>
        private System.Timers.Timer timer = new System.Timers.Timer(100);
    }
}
