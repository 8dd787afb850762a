/*
 * Renders one focuser of a FocusLynx hub as a Blazor page and lets the user connect, move, halt,
 * center, home or sync it and switch temperature compensation. The route's FocuserID picks the
 * focuser through HubStorage, and every readout property asks that focuser afresh on each render,
 * falling back to dashes or defaults when it is not connected. A 100 ms System.Timers timer queues
 * StateHasChanged through InvokeAsync so the readouts follow the hub while it moves, until Dispose
 * unhooks it. Step amounts typed by the user live in a lock-guarded dictionary keyed per focuser.
 * BuildRenderTree draws the page by hand with fixed sequence numbers, helped by small div, readout
 * and number-input builders.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Timers;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components;

using FocusLynx.Alpaca.Data;

using Blazored.Toast.Services;
using TorriTor;

namespace FocusLynx.Alpaca.Pages
{
    /// <summary>
    /// Without a number in the URL, FocuserID keeps the int default of 0, so the bare route shows
    /// the first focuser of the first hub.
    /// </summary>
    [Route("/focuslynxfocuser/{FocuserID:int}")]
    [Route("/focuslynxfocuser")]
    public class FocusLynxFocuser : ComponentBase, IDisposable
    {
        [Parameter]
        public int FocuserID { get; set; } // The ASCOM order of the hub among focusers in this service

        /// <summary>
        /// Connect calls Changed on this service after a successful connect so the menu can redraw
        /// with the new state.
        /// </summary>
        [Inject]
        private MenuRefreshService menuRefresh { get; set; }


        //Get the page used for opening the configuration page for this driver
        private string SetupLink
        {
            // The hub index is FocuserID divided by two and rounded down, because each hub carries
            // two focusers. For example, FocuserID 3 opens "instancesettings/1".
            get { return string.Format("instancesettings/{0}", Convert.ToInt16(Math.Floor((double)FocuserID / 2))); }
        }

        /// <summary>
        /// Maps a setting name with FocuserID appended to a step count. It is an instance field, so
        /// values last only as long as this page instance; if the instance is reused for another
        /// FocuserID, the suffix keeps each focuser's values apart.
        /// </summary>
        private Dictionary<string, int> settings = new Dictionary<string, int>();

        public int GetSetting(string key)
        {
            // Settings are keyed by name plus FocuserID, so each focuser keeps its own values. For
            // example, "MoveAmount" for FocuserID 3 is stored as "MoveAmount3". An unset key reads
            // as 100. Connect writes them on a worker thread while the page renders, hence the lock.
            lock (settings)
            {
                if (!settings.ContainsKey(key + FocuserID.ToString()))
                {
                    // Default
                    return 100;
                }
                return settings[key + FocuserID.ToString()];
            }
        }

        /// <summary>
        /// Adds or overwrites under the same FocuserID-suffixed key that GetSetting reads, inside
        /// the same lock, so a read never sees a half-done update from the worker thread.
        /// </summary>
        public void SetSetting(string key, int value)
        {
            lock (settings)
            {
                if (!settings.ContainsKey(key + FocuserID.ToString()))
                {
                    settings.Add(key + FocuserID.ToString(), value);
                }
                else
                {
                    settings[key + FocuserID.ToString()] = value;
                }
            }
        }

        /// <summary>
        /// Elapsed fires on a thread-pool thread, not on the renderer's thread, which is why
        /// OnPageRefresh goes through InvokeAsync.
        /// </summary>
        private Timer timer = new System.Timers.Timer(100); // x 100 ms for refreshing display interval

        /// <summary>
        /// Blazor calls Dispose when the page is removed; unhooking the handler and stopping the
        /// timer ends the ticks, so no further re-renders are queued for a component that is gone.
        /// </summary>
        public void Dispose()
        {
            timer.Elapsed -= OnPageRefresh;
            timer.Stop();
        }


        public int FocuserNumber // Focuser 1 or 2 in each hub
        {
            // Even IDs give 1 and odd IDs give 2, for example FocuserID 2 shows "Focuser 1" of hub
            // 1 and FocuserID 3 shows "Focuser 2".
            get { return (FocuserID % 2) + 1; }
        }

        /// <summary>
        /// Colour of the clickable status dot drawn in the connection row.
        /// </summary>
        public string ConnectionColor
        {
            get
            {
                if (Connected)
                    return "red";
                else
                    return "gray";
            }
        }

        /// <summary>
        /// Nothing is cached: each read asks the focuser, so every property below that branches on
        /// Connected reflects the hub state at the moment of rendering.
        /// </summary>
        public bool Connected
        {
            get
            {
                return Focuser.Connected;
            }
        }

        public string ConnectText
        {
            get
            {
                if (Connected)
                {
                    return "Disconnect";
                }
                else
                {
                    return "Connect";
                }
            }
        }

        public async Task ConnectOrDisconnect()
        {
            // A click while the hub call is still running is ignored, so no overlapping connect or
            // disconnect starts; the status dot is a span, which "disabled" does not stop.
            if (DuringConnect) return;
            try
            {
                // DuringConnect disables the connect button while the hub call is running.
                DuringConnect = true;
                // Because the handler awaits here, Blazor renders once at this point, so the
                // disabled state is visible while the hub call runs, and renders again when the
                // handler ends with DuringConnect cleared.
                await Task.Run(() =>
                {
                    // Connect and Disconnect catch their own hub errors and show toasts; the outer
                    // catch receives errors raised outside them, such as reading Connected here.
                    if (Connected)
                    {
                        Disconnect();
                    }
                    else
                    {
                        Connect();
                    }
                });
            }
            catch (Exception e)
            {
                DisplayError(e.Message);
            }
            finally
            {
                DuringConnect = false;
            }
        }

        public bool Disconnected
        {
            get
            {
                return !Connected;
            }
        }

        public string Nickname
        {
            get
            {
                if (Connected)
                {
                    return Focuser.Nickname;
                }
                else
                {
                    return "--------";
                }
            }
        }

        /// <summary>
        /// IsHomed is checked first, so a homed focuser shows its step count even if homing is also
        /// reported; before homing finishes the text shows the homing state instead of a number.
        /// </summary>
        public string Position
        {
            get
            {
                if (Connected)
                {
                    if (Focuser.IsHomed)
                        return Focuser.Position.ToString();
                    else if (Focuser.IsHoming)
                        return "Homing";
                    else
                        return "Not Homed";
                }
                else
                {
                    return "------";
                }
            }
        }

        /// <summary>
        /// Bound to the Temp. Comp. checkbox; reading false while disconnected leaves the box
        /// unchecked.
        /// </summary>
        public bool TemperatureComp
        {
            get
            {
                if (Connected)
                {
                    return Focuser.TempComp;
                }
                else
                    return false;
            }

            set
            {
                try
                {
                    if (Connected)
                    {
                        // Because of this comparison, assigning the value the hub already holds
                        // costs only a read and no write.
                        if (Focuser.TempComp != value)
                        {
                            // Only change if different, to reduce comm overhead in case UI gets confused
                            Focuser.TempComp = value;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Errors from the setter cannot reach the binder that called it, so they are
                    // shown as a toast and the checkbox re-renders from the hub's value on the
                    // next tick.
                    DisplayError(e.Message);
                }
            }
        }

        public string Temperature
        {
            get
            {
                if (Connected)
                {
                    try
                    {
                        // Any exception from reading the probe is mapped to "No Probe" below
                        // rather than shown as an error toast.
                        var temp = Focuser.Temperature; // when outside -40 to 60C, calling gives an error
                        // Formatted with two decimals in the server's current culture, for example
                        // 21.5 becomes "21.50°" under an English culture.
                        return temp.ToString("0.00") + "°";
                    }
                    catch
                    {
                        return "No Probe";
                    }
                }
                else
                {
                    return "------";
                }
            }
        }

        /// <summary>
        /// Used as the max attribute of the number inputs; it reads 0 while disconnected, when
        /// those inputs are disabled anyway.
        /// </summary>
        public int FocuserRange // The max value in steps
        {
            get
            {
                if (Connected)
                {
                    return Focuser.MaxStep;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Stored per focuser through GetSetting, so it reads 100 until set; Move_In and Move_Out
        /// add or subtract it.
        /// </summary>
        public int RelMoveAmount
        { 
            get => GetSetting("RelMoveAmount");
            set => SetSetting("RelMoveAmount",value);
        }

        /// <summary>
        /// Target step count for the absolute move, stored like RelMoveAmount and clamped only when
        /// Move runs.
        /// </summary>
        public int MoveAmount
        {
            get => GetSetting("MoveAmount");
            set => SetSetting("MoveAmount", value);
        }

        protected override void OnInitialized()
        {
            // The refresh timer starts here and keeps re-rendering every tick until Dispose;
            // AutoReset makes the ticks repeat instead of firing once.
            timer.Elapsed += OnPageRefresh;
            timer.AutoReset = true;
            timer.Enabled = true;

            base.OnInitialized();
        }

        //This will check to make sure the page parameters are legal after User control parameters
        protected override void OnAfterRender(bool firstRender)
        {
            // The hub index is FocuserID divided by two with integer division, for example
            // FocuserID 5 needs hub 2. The check runs after every render, including the
            // timer-driven ones, and redirects to focuser 0 with an error toast when that hub is
            // not stored.
            if (!Jalrobex.FocusLynx.HubStorage.Hubs.ContainsKey(FocuserID/2))
            {
                DisplayError("Unknown focuser requested, redirecting to default");
                NavigationManager.NavigateTo("/focuslynxfocuser/0", false);
            }

            base.OnAfterRender(firstRender);
        }

        //Refresh the data on this page
        private void OnPageRefresh(Object source, ElapsedEventArgs e)
        {
            try
            {
                // InvokeAsync moves StateHasChanged onto the renderer's context; its task is not
                // awaited, so the outer catch only sees errors thrown while scheduling and the
                // inner one those thrown while rendering. Both are dropped so the timer thread
                // keeps running.
                InvokeAsync(() =>
                {
                    try
                    {
                        StateHasChanged();
                    }
                    catch { };
                });
            }
            catch { };
        }

        /// <summary>
        /// Looked up on every access rather than stored, so each property read goes through
        /// HubStorage with the current FocuserID.
        /// </summary>
        private Focuser Focuser
        {
            get
            {
                return Jalrobex.FocusLynx.HubStorage.GetFocuserOrDefault(FocuserID);
            }
        }

        //Handle connecting to the hub. 
        private void Connect()
        {
            try
            {
                // Only acts when not yet connected, so a repeated connect does not reset the step
                // settings below.
                if (!Focuser.Connected)
                {
                    Focuser.Connected = true;
                    // This passes the hub's own value through the TemperatureComp setter, whose
                    // comparison then finds them equal and skips the write.
                    TemperatureComp = Focuser.TempComp;
                    // Each new connection resets the step settings for this FocuserID, and the
                    // sync target starts at half the maximum position with integer division, for
                    // example MaxPosition 125000 gives 62500.
                    RelMoveAmount = 100;
                    MoveAmount = 100;
                    SyncPosition = Focuser.MaxPosition / 2;

                    // Refresh menu after connect 
                    this.menuRefresh.Changed();
                }
            }
            catch (Exception e)
            {
                // The error is shown as a toast and not rethrown, so ConnectOrDisconnect's own
                // catch does not see it.
                toastService.ShowError("Error connecting. Message is: " + e.Message, "");
            }
        }

        private void Disconnect()
        {
            try
            {
                Focuser.Connected = false;
            }
            catch (Exception e)
            {
                toastService.ShowError("Error disconnecting. Message is: " + e.Message, "");
            }
        }

        //Move focuser
        private void Move()
        {
            try
            {
                if (Connected)
                {
                    // The number input's min and max only guide the browser widget, so the value
                    // is clamped here to 0..MaxStep before moving, for example an entry of 12000
                    // with MaxStep 10000 moves to 10000, and -5 moves to 0.
                    int pos = MoveAmount;
                    if (pos < 0)
                    {
                        pos = 0;
                    }
                    if (pos > Focuser.MaxStep)
                    {
                        pos = Focuser.MaxStep;
                    }

                    Focuser.Move(pos);           
                }
            }
            catch (Exception e)
            {
                toastService.ShowError("Error moving. Message is: " + e.Message, "");
            }
        }

        private void Move_In()
        {
            try
            {
                if(Connected)
                {
                    // The target is the current hub position minus the relative amount, floored at
                    // 0, for example position 50 with an amount of 100 moves to 0.
                    int pos = Focuser.Position - RelMoveAmount;
                    if (pos < 0)
                    {
                        pos = 0;
                    }

                    Focuser.Move(pos);
                }
            }
            catch (Exception e)
            {
                toastService.ShowError("Error moving. Message is: " + e.Message, "");
            }
        }

        private void Move_Out()
        {
            try
            {
                if (Connected)
                {
                    // The target is the current position plus the relative amount, capped at
                    // MaxStep, for example position 9950 plus 100 with MaxStep 10000 moves to
                    // 10000.
                    int pos = Focuser.Position + RelMoveAmount;
                    if (pos > Focuser.MaxStep)
                    {
                        pos = Focuser.MaxStep;
                    }

                    Focuser.Move(pos);
                }
            }
            catch (Exception e)
            {
                toastService.ShowError("Error moving. Message is: " + e.Message, "");
            }
        }

        private void Halt()
        {
            try
            {
                if (Connected)
                {
                    Focuser.Halt();
                }
            }
            catch (Exception e)
            {
                toastService.ShowError("Error halting. Message is: " + e.Message, "");
            }
        }

        private void Center()
        {
            try
            {
                if (Connected)
                {
                    Focuser.Center();
                }
            }
            catch (Exception e)
            {
                toastService.ShowError("Error moving. Message is: " + e.Message, "");
            }
        }
        /// <summary>
        /// Set only by ConnectOrDisconnect and rendered as the disabled state of the connect button
        /// and status dot.
        /// </summary>
        private bool DuringConnect { get; set; } = false;

        private bool LastConnectionState { get; set; } = false;

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        /// <summary>
        /// Shows "Home" only when connected and the focuser can home; in every other case the label
        /// is "Sync", matching which call HomeOrSync makes.
        /// </summary>
        private string SyncHomeText
        {
            get
            {
                if (Connected)
                {
                    if (CanHome)
                    {
                        return "Home";
                    }
                    else
                    {
                        return "Sync";
                    }
                }
                else
                    return "Sync";
            }
        }

        public bool CanHome
        {
            get
            {
                if (Connected)
                {
                    return Focuser.CanHome;
                }
                else return false;
            }
        }

        /// <summary>
        /// Because CanHome reads false while disconnected, CanSync is true then, so the sync number
        /// input is rendered, disabled, when no focuser is connected.
        /// </summary>
        public bool CanSync
        {
            get
            {
                return !CanHome;
            }
        }

        /// <summary>
        /// Stored with the other step settings, so it reads 100 until Connect sets it to half the
        /// maximum position.
        /// </summary>
        private int SyncPosition
        {
            get => GetSetting("SyncPosition");
            set => SetSetting("SyncPosition", value);
        }

        /// <summary>
        /// Picks the call from CanHome at click time; Sync sends SyncPosition exactly as typed,
        /// without the clamping that Move applies.
        /// </summary>
        private void HomeOrSync()
        {
            try
            {
                if (CanHome)
                {
                    Focuser.Home();
                }
                else
                {
                    Focuser.Sync(SyncPosition);
                }
            }
            catch (Exception e)
            {
                DisplayError(e.Message);
            }
        }

        [Inject]
        private IToastService toastService { get; set; }

        /// <summary>
        /// Shows the message as an error toast with an empty title; used wherever an exception
        /// message should reach the user.
        /// </summary>
        public void DisplayError(string error)
        {
            toastService.ShowError(error, "");
        }

        // Page layout
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Every frame has a fixed sequence number so Blazor's diff can match frames across
            // renders; keep them unchanged for the same frame and rising in code order. Helpers
            // take a block of numbers starting at the one passed: OpenDiv uses two, AddReadout
            // six, AddNumberInput eight without an id and ten with one, so the next literal skips
            // past that block, for example OpenDiv at 1 uses 1 and 2 and the next number is 3.
            builder.OpenElement(0, "fieldset");

            // Header row: title and settings link
            OpenDiv(builder, 1, "grid-container-three-split");
            builder.AddMarkupContent(3, "<div class=\"grid-item-left\"></div>\r\n            ");
            OpenDiv(builder, 4, "grid-item-center");
            builder.OpenElement(6, "h3");
            builder.AddAttribute(7, "style", "text-align:Center");
            builder.AddContent(8, "Focuser ");
            builder.AddContent(9, FocuserNumber);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(10, "\r\n\r\n            ");
            OpenDiv(builder, 11, "grid-item-left");
            builder.OpenComponent<NavLink>(13);
            builder.AddAttribute(14, "class", "nav-link");
            builder.AddAttribute(15, "href", SetupLink);
            builder.AddAttribute(16, "ChildContent", (RenderFragment)(linkBuilder =>
                linkBuilder.AddMarkupContent(17, "<span class=\"oi oi-cog\" aria-hidden=\"true\"></span>&nbsp;Settings\r\n                ")));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(18, "\r\n\r\n        <br>\r\n        ");

            OpenDiv(builder, 19, "grid-container-three");

            // Connection row
            OpenDiv(builder, 21, "grid-item-right");
            builder.OpenElement(23, "span");
            builder.AddAttribute(24, "id", "circle");
            builder.AddAttribute(25, "style", "background-color:" + ConnectionColor + ";  vertical-align:middle;");
            // Clicking the dot runs the same connect-or-disconnect handler as the button beside
            // it.
            builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConnectOrDisconnect));
            builder.AddAttribute(27, "class", "dot");
            builder.AddAttribute(28, "disabled", DuringConnect);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(29, "\r\n            ");
            OpenDiv(builder, 30, "grid-item-center");
            builder.OpenElement(32, "span");
            builder.AddAttribute(33, "disabled", Connected);
            builder.AddContent(34, Nickname);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(35, "\r\n            ");
            OpenDiv(builder, 36, "grid-item-left");
            builder.OpenElement(38, "button");
            builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConnectOrDisconnect));
            builder.AddAttribute(40, "style", "min-width:9ch; vertical-align:middle;");
            builder.AddAttribute(41, "class", "button-100");
            builder.AddAttribute(42, "disabled", DuringConnect);
            builder.AddContent(43, ConnectText);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(44, "\r\n\r\n            <div class=\"grid-item-center\"></div>\r\n            ");
            builder.AddMarkupContent(45, "<div class=\"grid-item-center\"><br></div>\r\n            <div class=\"grid-item-center\"></div>\r\n\r\n            ");

            // Halt, position and center
            OpenDiv(builder, 46, "grid-item-right");
            builder.OpenElement(48, "button");
            builder.AddAttribute(49, "id", "halt");
            builder.AddAttribute(50, "type", "button");
            builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Halt));
            builder.AddAttribute(52, "class", "button-100");
            builder.AddAttribute(53, "disabled", Disconnected);
            builder.AddContent(54, "Halt");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(55, "\r\n            ");
            // AddReadout at 56 uses 56 through 61, so the following markup continues at 62.
            AddReadout(builder, 56, Position);
            builder.AddMarkupContent(62, "\r\n            ");
            OpenDiv(builder, 63, "grid-item-left");
            builder.OpenElement(65, "button");
            builder.AddAttribute(66, "id", "center");
            builder.AddAttribute(67, "type", "button");
            builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Center));
            builder.AddAttribute(69, "class", "button-100");
            builder.AddAttribute(70, "disabled", Disconnected);
            builder.AddContent(71, "Center");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(72, "\r\n\r\n            <div class=\"grid-item-center\"></div>\r\n            ");
            builder.AddMarkupContent(73, "<div class=\"grid-item-center\"><p>Position</p></div>\r\n            <div class=\"grid-item-center\"></div>\r\n\r\n            <div class=\"grid-item-right\"></div>\r\n            ");

            // Temperature
            AddReadout(builder, 74, Temperature);
            builder.AddMarkupContent(80, "\r\n            <div class=\"grid-item-center\"></div>\r\n\r\n            <div class=\"grid-item-center\"></div>\r\n            ");
            builder.AddMarkupContent(81, "<div class=\"grid-item-center\"><p>Temperature</p></div>\r\n            <div class=\"grid-item-center\"></div>\r\n\r\n            <div class=\"grid-item-center\"></div>\r\n            ");

            // Temperature compensation
            OpenDiv(builder, 82, "grid-item-center");
            builder.AddMarkupContent(84, "<label for=\"tempcomp\">\r\n                    Temp. Comp.\r\n                </label>\r\n                ");
            builder.OpenElement(85, "input");
            builder.AddAttribute(86, "type", "checkbox");
            builder.AddAttribute(87, "name", "tempcomp");
            builder.AddAttribute(88, "id", "tempcomp");
            builder.AddAttribute(89, "disabled", Disconnected);
            // The bool is formatted for the checked attribute, the change binder writes back
            // through the TemperatureComp setter, and SetUpdatesAttributeName tells the renderer
            // that the browser changes checked itself so the diff stays in step.
            builder.AddAttribute(90, "checked", BindConverter.FormatValue(TemperatureComp, (CultureInfo)null));
            builder.AddAttribute(91, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => TemperatureComp = value, TemperatureComp, (CultureInfo)null));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(92, "\r\n            <div class=\"grid-item-center\"></div>\r\n\r\n            <div class=\"grid-item-center\"></div>\r\n            ");
            builder.AddMarkupContent(93, "<div class=\"grid-item-center\"><span>Relative Move</span></div>\r\n            <div class=\"grid-item-center\"></div>\r\n\r\n            ");

            // Relative move
            OpenDiv(builder, 94, "grid-item-right");
            builder.OpenElement(96, "button");
            builder.AddAttribute(97, "id", "move_in");
            builder.AddAttribute(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Move_In));
            builder.AddAttribute(99, "class", "button-100");
            builder.AddAttribute(100, "disabled", Disconnected);
            builder.AddContent(101, "In");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(102, "\r\n            ");
            OpenDiv(builder, 103, "grid-item-center");
            // Without an id this input uses 105 through 112, so the next markup is 113.
            AddNumberInput(builder, 105, null, RelMoveAmount, value => RelMoveAmount = value);
            builder.CloseElement();
            builder.AddMarkupContent(113, "\r\n            ");
            OpenDiv(builder, 114, "grid-item-left");
            builder.OpenElement(116, "button");
            builder.AddAttribute(117, "id", "move_out");
            builder.AddAttribute(118, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Move_Out));
            builder.AddAttribute(119, "class", "button-100");
            builder.AddAttribute(120, "disabled", Disconnected);
            builder.AddContent(121, "Out");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(122, "\r\n\r\n            <div class=\"grid-item-center\"></div>\r\n            ");
            builder.AddMarkupContent(123, "<div class=\"grid-item-center\"><br></div>\r\n            <div class=\"grid-item-center\"></div>\r\n\r\n            <div class=\"grid-item-center\"></div>\r\n            ");
            builder.AddMarkupContent(124, "<div class=\"grid-item-center\"><span>Absolute Move</span></div>\r\n            <div class=\"grid-item-center\"></div>\r\n\r\n            ");

            // Absolute move
            OpenDiv(builder, 125, "grid-item-right");
            builder.OpenElement(127, "button");
            builder.AddAttribute(128, "id", "move");
            builder.AddAttribute(129, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Move));
            builder.AddAttribute(130, "class", "button-100");
            builder.AddAttribute(131, "disabled", Disconnected);
            builder.AddContent(132, "Move To:");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(133, "\r\n            ");
            OpenDiv(builder, 134, "grid-item-center");
            // With an id this input uses 136 through 145, so the next markup is 146.
            AddNumberInput(builder, 136, "absmove", MoveAmount, value => MoveAmount = value);
            builder.CloseElement();
            builder.AddMarkupContent(146, "\r\n            <div class=\"grid-item-left\"></div>\r\n\r\n            <div class=\"grid-item-center\"></div>\r\n            ");
            builder.AddMarkupContent(147, "<div class=\"grid-item-center\"><br></div>\r\n            <div class=\"grid-item-center\"></div>\r\n\r\n            ");

            // Home or sync
            OpenDiv(builder, 148, "grid-item-right");
            builder.OpenElement(150, "button");
            builder.AddAttribute(151, "id", "homeorsync");
            builder.AddAttribute(152, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HomeOrSync));
            builder.AddAttribute(153, "class", "button-100");
            builder.AddAttribute(154, "disabled", Disconnected);
            builder.AddContent(155, SyncHomeText);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(156, "\r\n            ");
            OpenDiv(builder, 157, "grid-item-center");
            // The sync input is drawn only when homing is not available; because its numbers are
            // fixed, its appearing or disappearing between renders is matched cleanly by the diff.
            if (CanSync)
            {
                AddNumberInput(builder, 159, null, SyncPosition, value => SyncPosition = value);
            }
            builder.CloseElement();
            builder.AddMarkupContent(167, "\r\n            <div class=\"grid-item-left\"></div>");

            // These close the grid container opened at 19 and the fieldset opened at 0; every
            // OpenDiv above has a matching CloseElement before this.
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Opens a div and sets its class, but leaves it open: the caller must add the div's
        /// content and then call CloseElement.
        /// </summary>
        private static void OpenDiv(RenderTreeBuilder builder, int sequence, string cssClass)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", cssClass);
        }

        // Black box with red text showing a value
        private static void AddReadout(RenderTreeBuilder builder, int sequence, string text)
        {
            // Closes both the span and the div it opens, unlike OpenDiv, so the caller adds
            // nothing after it.
            OpenDiv(builder, sequence, "grid-item-center");
            builder.AddAttribute(sequence + 2, "style", "background-color:black");
            builder.OpenElement(sequence + 3, "span");
            builder.AddAttribute(sequence + 4, "style", "background-color:black;color:red;");
            builder.AddContent(sequence + 5, text);
            builder.CloseElement();
            builder.CloseElement();
        }

        // Step count input bound to a setting
        private void AddNumberInput(RenderTreeBuilder builder, int sequence, string id, int value, Action<int> setValue)
        {
            builder.OpenElement(sequence, "input");
            builder.AddAttribute(sequence + 1, "type", "number");
            // The optional id and name take two extra numbers, so the attributes after them shift
            // by two when an id is given; the same call site must always pass the same kind of id
            // to keep its numbers stable.
            int next = sequence + 2;
            if (id != null)
            {
                builder.AddAttribute(next, "id", id);
                builder.AddAttribute(next + 1, "name", id);
                next += 2;
            }
            builder.AddAttribute(next, "min", "0");
            // The browser's max follows FocuserRange, which is 0 while disconnected.
            builder.AddAttribute(next + 1, "max", FocuserRange);
            builder.AddAttribute(next + 2, "style", "text-align:center");
            builder.AddAttribute(next + 3, "disabled", Disconnected);
            builder.AddAttribute(next + 4, "value", BindConverter.FormatValue(value, CultureInfo.InvariantCulture));
            // The binder parses the typed text as an int using the invariant culture and hands it
            // to setValue, which stores it through SetSetting for this FocuserID.
            builder.AddAttribute(next + 5, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value, CultureInfo.InvariantCulture));
            // Tells the renderer the browser updates value itself, so the typed text and the
            // stored setting are diffed consistently.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
        }
    }
}
