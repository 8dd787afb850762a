/*
 * Blazor page that drives one focuser: it reads live state from the device object that HubStorage
 * returns for FocuserID, and sends connect, move, halt, center, home, sync and
 * temperature-compensation commands to it. Status properties query the device on each read. A 100
 * ms timer re-renders the page from the thread pool, so position and temperature stay current
 * while a move runs. Move amounts and the sync position sit in a locked dictionary that Connect
 * writes on a pool thread and the input bindings write on the render thread. Each command method
 * catches its own exception and shows it as a toast. FocuserID is split as FocuserID / 2 for the
 * hub key checked in OnAfterRender and as FocuserID % 2 + 1 for FocuserNumber.
 */
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Jalrobex.FocusLynx;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace FocusLynx.Alpaca.Pages {
    /// <summary>
    /// The page answers at the root and at /focuser with FocuserID left at its default of 0, and at
    /// /focuser/{id} with the id taken from the path. It implements IDisposable so that the refresh
    /// timer's handler is detached when the renderer discards the component.
    /// </summary>
    [Route("/")]
    [Route("/focuser/{FocuserID:int}")]
    [Route("/focuser")]
    public class FocuserControl : ComponentBase, IDisposable {
        //parameters

        /// <summary>
        /// Gets or sets the focuser id parameter
        /// </summary>
        [Parameter] public int FocuserID { get; set; }
        // properties
        #region Properies 

        private string SetupLink { get => string.Format("instancesettings/{0}",Convert.ToInt16(Math.Floor((double)FocuserID/2))); }

        // Settings


        private Dictionary<string, int> settings = new Dictionary<string, int>();

        /// <summary>
        /// Settings are stored under the key name with FocuserID appended, so "MoveAmount" for
        /// focuser 3 is stored as "MoveAmount3". A key that was never set reads as 100. Connect
        /// writes them on a pool thread while the page renders, hence the lock.
        /// </summary>
        public int GetSetting(string key) {
            // Both the ContainsKey check and the read happen inside one lock, so a SetSetting on
            // another thread cannot slip in between them.
            lock (settings) {
                if (!settings.ContainsKey(key + FocuserID.ToString())) {
                    return 100;
                }
                return settings[key + FocuserID.ToString()];
            }
        }
        /// <summary>
        /// Adds the key on its first write and overwrites it afterwards, so each key appears at
        /// most once. It takes the same lock as GetSetting.
        /// </summary>
        public void SetSetting(string key, int value) {
            lock (settings) {
                if (!settings.ContainsKey(key + FocuserID.ToString())) {
                    settings.Add(key + FocuserID.ToString(), value);
                }
                else {
                    settings[key + FocuserID.ToString()] = value;
                }
            }
        }

        #region Dependency Injection Properties
        /// <summary>
        /// Connect calls Changed on this service once the device has been connected and the
        /// defaults have been written.
        /// </summary>
        [Inject] private FocusLynx.Alpaca.Data.MenuRefreshService menuRefresh { get; set; }
        #endregion


        #region Dependency Injection

        /// <summary>
        /// Used by OnAfterRender to leave the page when FocuserID names no known hub.
        /// </summary>
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        /// <summary>
        /// Caught device exceptions end up here as error toasts with an empty title.
        /// </summary>
        [Inject]
        private IToastService toastService { get; set; }
        #endregion

        /// <summary>
        /// Our page fresh timer
        /// </summary>
        private System.Timers.Timer timer = new System.Timers.Timer(100);

        /// <summary>
        /// Runs on a thread-pool thread at each timer tick, so it cannot call StateHasChanged
        /// directly; InvokeAsync queues the call on the component's dispatcher. The returned task
        /// is not awaited, and both catch blocks drop any failure raised inside them, so a failed
        /// tick shows nothing.
        /// </summary>
        private void OnPageRefresh(Object source, System.Timers.ElapsedEventArgs e)
        {
            try {
                InvokeAsync(() => {
                    try {
                        StateHasChanged();
                    }
                    catch { }
                }) ;
            }
            catch {
            }
        }

        /// <summary>
        /// Gives 1 or 2 for non-negative IDs. For example, FocuserID 4 gives 1 and FocuserID 5
        /// gives 2, and both share hub key 2 in OnAfterRender.
        /// </summary>
        public int FocuserNumber { get {
                return FocuserID % 2 + 1;
            } }
        /// <summary>
        /// Feeds the inline background colour of the clickable dot in BuildRenderTree. It reads
        /// Connected, so the dot follows the device state at each timer render.
        /// </summary>
        public string ConnectionColor {
            get {
                if (Connected) {
                    return "red";
                }
                else
                {
                    return "gray";
                }
            }
        }


        /// <summary>
        /// Gets focuser object to use in software
        /// </summary>
        private TorriTor.Focuser Focuser { get {
                // Nothing is cached. Every member that reads Focuser looks the device up again for
                // the current FocuserID, so a changed FocuserID parameter takes effect at the next
                // access.
                return HubStorage.GetFocuserOrDefault(FocuserID);
            } }

        /// <summary>
        /// Connects. Sets various values up
        /// </summary>
        private void Connect()
        {
            // Runs inside Task.Run from ConnectOrDisconnect, so everything here happens on a pool
            // thread, including the settings writes and the toast.
            try {
                // A device that is already connected is left alone, and its stored move amounts
                // are not reset.
                if (!Focuser.Connected) {
                    Focuser.Connected = true;
                    TemperatureComp = Focuser.TempComp;
                    // Both move amounts restart at 100 on each fresh connect, the same value
                    // GetSetting returns for an unset key.
                    RelMoveAmount = 100;
                    MoveAmount = 100;
                    // Starts the sync field in the middle of travel. For example, a MaxPosition of
                    // 10000 gives 5000, and 10001 also gives 5000 because of integer division.
                    SyncPosition = Focuser.MaxPosition / 2;
                    // Reached only when every earlier step in this branch succeeds. A failure in
                    // any of them goes to the toast and skips this call.
                    menuRefresh.Changed();
                }
            }
            catch (Exception ex) {
                toastService.ShowError("Error connecting. Message is: " + ex.Message, "");
            }


        }

        /// <summary>
        /// Disconnects
        /// </summary>
        private void Disconnect()
        {
            try {
                // Sent without checking Connected first, so it also runs when the device already
                // reports disconnected.
                Focuser.Connected = false;
            }
            catch (Exception ex) {
                toastService.ShowError("Error connecting. Message is: " + ex.Message, "");
            }
        }

        /// <summary>
        /// Moves our motor to the selected position
        /// </summary>
        private void Move()
        {
            try {
                if (Connected) {
                    // MoveAmount comes from the absolute-move input. The browser does not enforce
                    // that input's min and max attributes on typed values, so the range is checked
                    // again here.
                    int moveTo = MoveAmount;

                    if (moveTo < 0) {
                        moveTo = 0;
                    }
                    // For example, MoveAmount 12000 with MaxStep 10000 moves to 10000, and -5
                    // moves to 0.
                    if (moveTo > Focuser.MaxStep) {
                        moveTo = Focuser.MaxStep;
                    }

                    Focuser.Move(moveTo);
                }
            }
            catch (Exception ex) {
                toastService.ShowError("Error moving. Message is: " + ex.Message, "");
            }

        }

        /// <summary>
        /// Relative Move. Move_In
        /// </summary>
        private void Move_In()
        {
            try {
                if (Connected) {
                    // For example, position 60 with a step of 100 gives -40, which the next check
                    // raises to 0.
                    int moveTo = Focuser.Position - RelMoveAmount;
                    if (moveTo < 0) {
                        moveTo = 0;
                    }
                    Focuser.Move(moveTo);
                }
            }
            catch (Exception ex) {
                toastService.ShowError("Error moving. Message is: " + ex.Message, "");
            }

        }

        /// <summary>
        /// Relative Move. Move_Out
        /// </summary>
        private void Move_Out()
        {
            try {
                if (Connected) {
                    // For example, position 9950 with a step of 100 and MaxStep 10000 gives 10050,
                    // which is capped at 10000. Only the upper bound is checked here.
                    int moveTo = Focuser.Position + RelMoveAmount;
                    if (moveTo > Focuser.MaxStep) {
                        moveTo = Focuser.MaxStep;
                    }
                    Focuser.Move(moveTo);
                }
            }
            catch (Exception ex) {
                toastService.ShowError("Error moving. Message is: " + ex.Message, "");
            }

        }

        /// <summary>
        /// Halts our device
        /// </summary>
        private void Halt()
        {
            try {
                if (Connected) {
                    // Skipped while disconnected, like the other command methods. The button that
                    // calls it is disabled then as well.
                    Focuser.Halt();
                }
            }
            catch (Exception ex) {
                toastService.ShowError("Error halting. Message is: " + ex.Message, "");
            }

        }

        /// <summary>
        /// Move to center position
        /// </summary>
        private void Center()
        {
            try {
                if (Connected) {
                    // The target position is chosen by the device object; this page passes no
                    // value.
                    Focuser.Center();
                }
            }
            catch (Exception ex) {
                toastService.ShowError("Error moving. Message is: " + ex.Message, "");
            }
        }

        /// <summary>
        /// Gets either a home or sync
        /// </summary>
        private string SyncHomeText {
            // Shows "Home" only while a connected device can home. A disconnected page always
            // shows "Sync", which matches CanSync being true when disconnected.
            get {
                if (Connected) {
                    if (CanHome) {
                        return "Home";
                    }
                    else
                    {
                        return "Sync";
                    }
                }
                else {
                    return "Sync";
                }
            }
        }

        /// <summary>
        /// Gets if we can home or not
        /// </summary>
        public bool CanHome {
            get {
                if (Connected) {
                    // Read from the device on each access, so the button text and the presence of
                    // the sync input can change between renders.
                    return Focuser.CanHome;
                }
                else {
                    return false;
                }
            }
        }

        /// <summary>
        /// Inverse of CanHome
        /// </summary>
        public bool CanSync {
            // Also true while disconnected, which is why BuildRenderTree still renders a disabled
            // sync input then.
            get { return !CanHome; }
        }

        /// <summary>
        /// Gets and sets the SyncPosition
        /// </summary>
        private int SyncPosition {
            // Backed by the settings dictionary like the move amounts. Connect seeds it from
            // MaxPosition, and the sync input updates it.
            get => GetSetting("SyncPosition"); set => SetSetting("SyncPosition", value);
        }

        /// <summary>
        /// Either homes or syncs the device
        /// </summary>
        private void HomeOrSync()
        {
            // There is no Connected check here. While disconnected, CanHome is false, so this
            // would take the Sync branch, and any exception from the device goes to the toast. The
            // button is disabled while disconnected.
            try {
                if (CanHome) {
                    Focuser.Home();
                }
                else
                {
                    // Passes SyncPosition, which holds the value last entered in the sync input or
                    // the one seeded by Connect.
                    Focuser.Sync(SyncPosition);
                }
            }
            catch (Exception ex) {
                DisplayError(ex.Message);
            }

        }

        /// <summary>
        /// Displays an error message as a popup
        /// </summary>
        public void DisplayError(string error)
        {
            // Shared by HomeOrSync, ConnectOrDisconnect and the TemperatureComp setter. The other
            // command methods call the toast service directly with their own message prefix.
            toastService.ShowError(error, "");
        }


        /// <summary>
        /// Page cleanup
        /// </summary>
        public void Dispose() {
            // The handler is detached before the timer stops, so later ticks no longer call
            // OnPageRefresh on this component.
            timer.Elapsed -= OnPageRefresh;
            timer.Stop();
        }


        /// <summary>
        /// Gets the focuser connection state
        /// </summary>
        public bool Connected { get {
                // Every status property and the disabled state of each control go through this
                // getter. It is therefore queried many times per render, at roughly ten renders a
                // second.
                return Focuser.Connected;
            }
}

        /// <summary>
        /// Gets text for the connect button
        /// </summary>
        public string ConnectText {
            // Connected is checked first. During a disconnect the button keeps reading
            // "Disconnect" until the device call returns, so "Connecting" only appears for a
            // connect.
            get {
                if (Connected) {
                    return "Disconnect";
                }
                else if (DuringConnect) {
                    return "Connecting";
                }
                else {
                    return "Connect";
                }
            }
        }

        /// <summary>
        /// Gets the DuringConnect state
        /// </summary>
        private bool DuringConnect { get; set; } = false;

        /// <summary>
        /// Gets or sets the LastConnectionState
        /// </summary>
        private bool LastConnectionState { get; set; } = false;

        /// <summary>
        /// Combines the Connect and Disconnect to make it run asynchronously.
        /// </summary>
        public async Task ConnectOrDisconnect()
        {
            // A click while the device call is still running is ignored, as the indicator is a span
            // that "disabled" does not stop.
            if (DuringConnect) return;
            try {
                // This is set before the work starts so the connect button is disabled while the
                // device call is running. The finally block clears it even if the call throws.
                DuringConnect = true;
                // Task.Run moves the blocking device call off the renderer's thread, so the page
                // can render the "Connecting" text and the disabled button while it waits. Connect
                // and Disconnect catch their own exceptions, so the catch below sees only what
                // escapes them.
                await Task.Run(() => {

                    // The choice is made on the pool thread from the device state at that moment,
                    // not from what the button showed when it was clicked.
                    if (Connected) {
                        Disconnect();
                    }
                    else {
                        Connect();
                    }

                });
            }
            catch (Exception ex) {
                DisplayError(ex.Message);

            }
            finally {
                // Once the returned task completes, the event callback re-renders the page, so the
                // button gets back its normal text and enabled state.
                DuringConnect = false;
            }
        }

        /// <summary>
        /// Gets whether the device is disconnected
        /// </summary>
        public bool Disconnected {
            // Bound to the disabled attribute of every command control except the connect button,
            // so they are all disabled while no device is connected.
            get { return !Connected; }
        }

        /// <summary>
        /// Gets the focuser nickname
        /// </summary>
        public string Nickname {
            get {
                // While disconnected the device is not read and a dash placeholder is shown.
                if (Connected) {
                    return Focuser.Nickname;
                }
                else {
                    return "--------";
                }
            }
        }

        /// <summary>
        /// Gets the position string to display
        /// </summary>
        public string Position {
            get {
                if (Connected) {
                    // The numeric position is shown only once the device reports that it is homed.
                    // Until then the text tells whether homing is in progress.
                    if (Focuser.IsHomed) {
                        return Focuser.Position.ToString();
                    }
                    else if (Focuser.IsHoming) {
                        return "Homing";
                    }
                    else {
                        return "Not Homed";
                    }
                }
                else {
                    return "------";
                }
            }
        }

        /// <summary>
        /// Gets or sets the temperature comp
        /// </summary>
        public bool TemperatureComp {
            get {
                if (Connected) {
                    return Focuser.TempComp;

                }
                else return false;
            }
            // The checkbox binder calls this setter on each change. The value is written only when
            // it differs from what the device reports, and a write while disconnected is dropped.
            // The next render then shows the device state again.
            set {
                try {
                    if (Connected) {
                        if (Focuser.TempComp != value) {
                            Focuser.TempComp = value;
                        }
                    }
                }
                catch (Exception ex) {
                    DisplayError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Gets the Temperature string to display
        /// </summary>
        public string Temperature {
            get {
                if (Connected) {
                    try {
                        // Each branch reads the device. Any exception from these reads is treated
                        // as "No Probe" instead of breaking the render.
                        if (Focuser.TempCompAvailable) {
                            double temp = Focuser.Temperature;
                            // Formatted with two decimals in the server's current culture. For
                            // example, 12.5 becomes "12.50°".
                            return temp.ToString("0.00") + "°";
                        }
                        else if (Focuser.RemoteInOutAttached) {
                            return "Keypad";
                        }
                        else {
                            return "No Probe";
                        }
                    }
                    catch {
                        return "No Probe";
                    }
                }
                else {
                    return "------";
                }
            }
        }

        /// <summary>
        /// Gets the range of the device
        /// </summary>
        public int FocuserRange {
            // Used as the max attribute of the three number inputs. It drops to 0 while
            // disconnected, when those inputs are disabled.
            get {
                if (Connected) {
                    return Focuser.MaxStep;
                }
                else {
                    return 0;
                }
            }
        }

        //used to cotrol state from UI
        public int RelMoveAmount { get => GetSetting("RelMoveAmount"); set => SetSetting("RelMoveAmount",value); }
        /// <summary>
        /// Both amounts live in the settings dictionary, so a value typed into an input survives
        /// re-renders. Move, Move_In or Move_Out reads it again at click time.
        /// </summary>
        public int MoveAmount { get => GetSetting("MoveAmount"); set => SetSetting("MoveAmount", value); }
       
        #endregion



        // life cycle functions
        #region building and redraws

        protected override void OnInitialized()
        {

            // set up timer
            timer.Elapsed += OnPageRefresh;
            // AutoReset makes the 100 ms interval repeat, and setting Enabled starts the timer.
            // The page then re-renders about ten times a second until Dispose stops it.
            timer.AutoReset = true;
            timer.Enabled = true;

            base.OnInitialized();
        }

        /// <summary>
        /// Runs after every render, including each timer-driven one, so the hub check repeats about
        /// ten times a second. HubStorage.Hubs is keyed by FocuserID / 2; for example, FocuserID 5
        /// needs hub 2. A missing hub shows a toast and navigates to the fixed path
        /// "/focuslynxfocuser/0". The render just before this has already read Focuser through
        /// GetFocuserOrDefault.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            if (!Jalrobex.FocusLynx.HubStorage.Hubs.ContainsKey(FocuserID / 2)) {
                DisplayError("Unknown focuser requested, redirecting to default");
                NavigationManager.NavigateTo("/focuslynxfocuser/" + (0).ToString(), false);
            }
            base.OnAfterRender(firstRender);
        }

        /// <summary>
        /// Content of the settings link
        /// </summary>
        private static readonly RenderFragment SettingsLinkContent = linkBuilder =>
            linkBuilder.AddMarkupContent(10, "<span class=\"oi oi-cog\" aria-hidden=\"true\"></span>&nbsp;Settings\n                ");

        /// <summary>
        /// Sequence numbers are fixed constants so the renderer's diff can match each frame with
        /// the same frame of the previous render. They must stay unique and rising in source order
        /// when elements are added or moved. Every OpenElement or OpenComponent needs its matching
        /// Close.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "fieldset");

            // settings link
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "grid-container-three-split");
            builder.AddMarkupContent(3, "<div class=\"grid-item-left\"></div>\n            <div class=\"grid-item-center\"></div>\n\n            ");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "grid-item-left");
            // The NavLink receives SetupLink as its href and the static SettingsLinkContent
            // fragment as its child content. For example, FocuserID 3 links to
            // "instancesettings/1".
            builder.OpenComponent<NavLink>(6);
            builder.AddAttribute(7, "class", "nav-link");
            builder.AddAttribute(8, "href", SetupLink);
            builder.AddAttribute(9, "ChildContent", SettingsLinkContent);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(11, "\n\n        ");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "grid-container-three");

            // connection indicator, nickname and connect button
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "grid-item-center");
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "id", "circle");
            builder.AddAttribute(18, "style", "background-color:" + ConnectionColor + ";  vertical-align:middle;");
            // The status dot is clickable too, and it calls the same ConnectOrDisconnect as the
            // button.
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConnectOrDisconnect));
            builder.AddAttribute(20, "class", "dot");
            builder.AddAttribute(21, "disabled", DuringConnect);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(22, "\n            ");

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "grid-item-center");
            builder.OpenElement(25, "strong");
            builder.AddAttribute(26, "disabled", Connected);
            builder.AddContent(27, Nickname);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(28, "\n            ");

            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "grid-item-left");
            builder.OpenElement(31, "button");
            builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConnectOrDisconnect));
            builder.AddAttribute(33, "style", "min-width:9ch; vertical-align:middle;");
            builder.AddAttribute(34, "class", "button-100");
            // Disabled only while DuringConnect is true and not while disconnected, because this
            // button is how a connection starts.
            builder.AddAttribute(35, "disabled", DuringConnect);
            builder.AddContent(36, ConnectText);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(37, "\n\n            <div class=\"grid-item-center\"></div>\n            ");
            builder.AddMarkupContent(38, "<div class=\"grid-item-center\"><br></div>\n            <div class=\"grid-item-center\"></div>\n\n            ");

            // halt, position and center
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "grid-item-right");
            builder.OpenElement(41, "button");
            builder.AddAttribute(42, "id", "halt");
            builder.AddAttribute(43, "type", "button");
            builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Halt));
            builder.AddAttribute(45, "class", "button-100");
            builder.AddAttribute(46, "disabled", Disconnected);
            builder.AddContent(47, "Halt");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(48, "\n            ");

            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "grid-item-center");
            builder.AddAttribute(51, "style", "background-color:black");
            builder.OpenElement(52, "span");
            builder.AddAttribute(53, "style", "background-color:black;color:red;");
            // Position is evaluated again on each render, so during a move the shown number
            // follows the device at the timer rate.
            builder.AddContent(54, Position);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(55, "\n            ");

            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "grid-item-left");
            builder.OpenElement(58, "button");
            builder.AddAttribute(59, "id", "center");
            builder.AddAttribute(60, "type", "button");
            builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Center));
            builder.AddAttribute(62, "class", "button-100");
            builder.AddAttribute(63, "disabled", Disconnected);
            builder.AddContent(64, "Center");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(65, "\n\n            <div class=\"grid-item-center\"></div>\n            ");
            builder.AddMarkupContent(66, "<div class=\"grid-item-center\"><p>Position</p></div>\n            <div class=\"grid-item-center\"></div>\n\n            <div class=\"grid-item-right\"></div>\n            ");

            // temperature
            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "grid-item-center");
            builder.AddAttribute(69, "style", "background-color:black");
            builder.OpenElement(70, "span");
            builder.AddAttribute(71, "style", "background-color:black;color:red;");
            builder.AddContent(72, Temperature);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(73, "\n            <div class=\"grid-item-center\"></div>\n\n            <div class=\"grid-item-center\"></div>\n            ");
            builder.AddMarkupContent(74, "<div class=\"grid-item-center\"><p>Temperature</p></div>\n            <div class=\"grid-item-center\"></div>\n\n            <div class=\"grid-item-center\"></div>\n            ");

            // temperature compensation
            builder.OpenElement(75, "div");
            builder.AddAttribute(76, "class", "grid-item-center");
            builder.AddMarkupContent(77, "<label for=\"tempcomp\">\n                    Temp. Comp.\n                </label>\n                ");
            builder.OpenElement(78, "input");
            builder.AddAttribute(79, "type", "checkbox");
            builder.AddAttribute(80, "name", "tempcomp");
            builder.AddAttribute(81, "id", "tempcomp");
            builder.AddAttribute(82, "disabled", Disconnected);
            // The checkbox value and its binder both go through TemperatureComp.
            // SetUpdatesAttributeName tells the renderer that the browser changes "checked"
            // itself, so the diff does not work against the user's click.
            builder.AddAttribute(83, "checked", BindConverter.FormatValue(TemperatureComp));
            builder.AddAttribute(84, "onchange", EventCallback.Factory.CreateBinder(this, newValue => TemperatureComp = newValue, TemperatureComp));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(85, "\n            <div class=\"grid-item-center\"></div>\n\n            <div class=\"grid-item-center\"></div>\n            ");
            builder.AddMarkupContent(86, "<div class=\"grid-item-center\"><span>Relative Move</span></div>\n            <div class=\"grid-item-center\"></div>\n\n            ");

            // relative move
            builder.OpenElement(87, "div");
            builder.AddAttribute(88, "class", "grid-item-right");
            builder.OpenElement(89, "button");
            builder.AddAttribute(90, "id", "move_in");
            builder.AddAttribute(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Move_In));
            builder.AddAttribute(92, "class", "button-100");
            builder.AddAttribute(93, "disabled", Disconnected);
            builder.AddContent(94, "In");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(95, "\n            ");

            builder.OpenElement(96, "div");
            builder.AddAttribute(97, "class", "grid-item-center");
            builder.OpenElement(98, "input");
            builder.AddAttribute(99, "type", "number");
            builder.AddAttribute(100, "min", "0");
            // The browser uses min and max for the spinner. FocuserRange makes max 0 while
            // disconnected.
            builder.AddAttribute(101, "max", (object)FocuserRange);
            builder.AddAttribute(102, "class", "numericinput");
            builder.AddAttribute(103, "disabled", Disconnected);
            // The invariant culture is used for both formatting and parsing, so the number
            // round-trips the same way whatever the server culture is.
            builder.AddAttribute(104, "value", BindConverter.FormatValue(RelMoveAmount, CultureInfo.InvariantCulture));
            builder.AddAttribute(105, "onchange", EventCallback.Factory.CreateBinder(this, newValue => RelMoveAmount = newValue, RelMoveAmount, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(106, "\n            ");

            builder.OpenElement(107, "div");
            builder.AddAttribute(108, "class", "grid-item-left");
            builder.OpenElement(109, "button");
            builder.AddAttribute(110, "id", "move_out");
            builder.AddAttribute(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Move_Out));
            builder.AddAttribute(112, "class", "button-100");
            builder.AddAttribute(113, "disabled", Disconnected);
            builder.AddContent(114, "Out");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(115, "\n\n            <div class=\"grid-item-center\"></div>\n            ");
            builder.AddMarkupContent(116, "<div class=\"grid-item-center\"><br></div>\n            <div class=\"grid-item-center\"></div>\n\n            <div class=\"grid-item-center\"></div>\n            ");
            builder.AddMarkupContent(117, "<div class=\"grid-item-center\"><span>Absolute Move</span></div>\n            <div class=\"grid-item-center\"></div>\n\n            ");

            // absolute move
            builder.OpenElement(118, "div");
            builder.AddAttribute(119, "class", "grid-item-right");
            builder.OpenElement(120, "button");
            builder.AddAttribute(121, "id", "move");
            builder.AddAttribute(122, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Move));
            builder.AddAttribute(123, "class", "button-100");
            builder.AddAttribute(124, "disabled", Disconnected);
            builder.AddContent(125, "Move To:");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(126, "\n            ");

            builder.OpenElement(127, "div");
            builder.AddAttribute(128, "class", "grid-item-center");
            builder.OpenElement(129, "input");
            builder.AddAttribute(130, "type", "number");
            builder.AddAttribute(131, "id", "absmove");
            builder.AddAttribute(132, "name", "absmove");
            builder.AddAttribute(133, "min", "0");
            builder.AddAttribute(134, "max", (object)FocuserRange);
            builder.AddAttribute(135, "class", "numericinput");
            builder.AddAttribute(136, "disabled", Disconnected);
            builder.AddAttribute(137, "value", BindConverter.FormatValue(MoveAmount, CultureInfo.InvariantCulture));
            builder.AddAttribute(138, "onchange", EventCallback.Factory.CreateBinder(this, newValue => MoveAmount = newValue, MoveAmount, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(139, "\n            <div class=\"grid-item-left\"></div>\n\n            <div class=\"grid-item-center\"></div>\n            ");
            builder.AddMarkupContent(140, "<div class=\"grid-item-center\"><br></div>\n            <div class=\"grid-item-center\"></div>\n\n            ");

            // home or sync
            builder.OpenElement(141, "div");
            builder.AddAttribute(142, "class", "grid-item-right");
            builder.OpenElement(143, "button");
            builder.AddAttribute(144, "id", "homeorsync");
            builder.AddAttribute(145, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HomeOrSync));
            builder.AddAttribute(146, "class", "button-100");
            builder.AddAttribute(147, "disabled", Disconnected);
            builder.AddContent(148, SyncHomeText);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(149, "\n            ");

            builder.OpenElement(150, "div");
            builder.AddAttribute(151, "class", "grid-item-center");
            // The sync input exists only when the device cannot home, or when it is disconnected.
            // The block keeps its own sequence numbers, so the diff can insert or remove it as
            // CanSync changes.
            if (CanSync) {
                builder.OpenElement(152, "input");
                builder.AddAttribute(153, "type", "number");
                builder.AddAttribute(154, "min", "0");
                builder.AddAttribute(155, "max", (object)FocuserRange);
                builder.AddAttribute(156, "class", "numericinput");
                builder.AddAttribute(157, "disabled", Disconnected);
                builder.AddAttribute(158, "value", BindConverter.FormatValue(SyncPosition, CultureInfo.InvariantCulture));
                builder.AddAttribute(159, "onchange", EventCallback.Factory.CreateBinder(this, newValue => SyncPosition = newValue, SyncPosition, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            // Closes the cell that holds the sync input, so the cell stays in the grid even when
            // the input is left out.
            builder.CloseElement();
            builder.AddMarkupContent(160, "\n            <div class=\"grid-item-left\"></div>");

            // Closes the grid-container-three div, and the next line closes the fieldset opened at
            // the start.
            builder.CloseElement();
            builder.CloseElement();
        }


        #endregion
    }
}
