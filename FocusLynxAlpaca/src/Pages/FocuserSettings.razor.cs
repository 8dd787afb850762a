using Jalrobex.FocusLynx;
using TorriTor;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Blazored.Toast.Services;
using System.Web;

namespace FocusLynx.Alpaca.Pages
{
    /// <summary>
    /// Configuration way to configure an individual Focuser.
    /// </summary>
    [Route("/focusersettings")]
    [Route("/focusersettings/{FocuserID:int}")]
    public class FocuserSettings : ComponentBase, IDisposable
    {
        #region Parameters
        /// <summary>
        /// Used to identify which focuser is being configured.
        /// </summary>
        [Parameter]
        public int FocuserID { get; set; }
        #endregion 

        #region Properties
        /// <summary>
        /// Called by the Blazor framework to allow for cleanup when finished with the component.
        /// </summary>
        public void Dispose()
        {

        }
        /// <summary>
        /// The number of the focuser starting at 1, which is translated from the globally unique ID.
        /// </summary>
        public int FocuserNumber => (FocuserID % 2) + 1;
        /// <summary>
        /// The Focuser that is presently being configured.
        /// </summary>
        private Focuser Focuser => HubStorage.GetFocuserOrDefault(FocuserID);
        /// <summary>
        /// Indiciates if this Focuser is recognized as connected.
        /// </summary>
        public bool FocuserConnected => Focuser.Connected;
        /// <summary>
        /// Property bound to the Nickname Element on the form.
        /// </summary>
        public string Nickname { get; set; } = null;
        /// <summary>
        /// The command reporting the presetly configured Device Type.
        /// </summary>
        private string deviceType;
        /// <summary>
        /// Property bound to the Device Type Element on the form.
        /// </summary>
        public string DeviceType
        {
            get { return deviceType; }
            set
            {
                deviceType = value;
                // A maximum of 0 means none has been loaded or entered yet, so choosing a type
                // fills in 65535. A non-zero value the user already has is kept.
                if (MaximumPosition == 0) MaximumPosition = 65535;
            }
        }
        /// <summary>
        /// Property bound to the Temperature Offset Element on the form.
        /// </summary>
        public double TemperatureOffset { get; set; } = 0;
        /// <summary>
        /// Property bound to the Max Position Element on the form.
        /// </summary>
        public int MaximumPosition { get; set; } = 0;
        /// <summary>
        /// Indicates if the Max Position can be set. The default position cannot be set as it returns the step of the instrument.
        /// </summary>
        public bool CannotSetMax => CanHome;
        /// <summary>
        /// Property bound to the Sync Position Element on the form.
        /// </summary>
        public int SyncPosition { get; set; }
        /// <summary>
        /// Property bound to the Backlash Compensation Element on the form.
        /// </summary>
        public bool BacklashCompensationEnabled { get; set; }
        /// <summary>
        /// Property bound to the Backlash Compensation Steps Element on the form.
        /// </summary>
        public uint BacklashSteps { get; set; }
        /// <summary>
        /// Property bound to the Step Size Element on the form.
        /// </summary>
        public double StepSize { get; set; } = 0;
        /// <summary>
        /// Property bound to the Reverse Element on the form.
        /// </summary>
        public bool Reverse { get; set; }
        /// <summary>
        /// Property bound to the TCMode Element on the form.
        /// </summary>
        public char TCMode { get; set; }
        /// <summary>
        /// Description of the temp comp mode on the device.
        /// </summary>
        public string TCModeDesc { get; set; }
        /// <summary>
        /// Property bound to the Temp Comp at start Element on the form.
        /// </summary>
        public bool TCAtStart { get; set; }
        /// <summary>
        /// Indicates whether this device supports the sync and home commands.
        /// </summary>
        public bool CanHome
        {
            get
            {
                // Only connected devices whose type designator starts with 'O' can home. Every
                // other type uses the sync field instead.
                if (this.FocuserConnected) return DeviceType.StartsWith('O');
                return false;
            }
        }
        /// <summary>
        /// Disables the Reset button, so it is active only while the reset checkbox is ticked.
        /// </summary>
        public bool ResetDisabled
        {
            get { return !ResetEnabled; }
        }
        /// <summary>
        /// Used to control if the reset button is enabled.
        /// </summary>
        public bool ResetEnabled { get; set; } = false;
        /// <summary>
        /// The list of selectable device types.
        /// </summary>
        public List<FocuserType> DeviceTypes {
            get
            {
                // Flattens each entry's default type and its subtypes into one list, keeping the
                // first type seen for each designator, so the dropdown shows no repeated
                // designators and keeps the order they were found in.
                List<FocuserType> usedTypes = new();
                foreach (var focuser in Focuser.DeviceTypes)
                {
                    if (!usedTypes.Any(t => t.Designator == focuser.Default.Designator)) usedTypes.Add(focuser.Default);
                    foreach (var sub in focuser.SubTypes)
                    {
                        if (!usedTypes.Any(t => t.Designator == sub.Designator)) usedTypes.Add(sub);
                    }
                }
                return usedTypes;
            }
        }
        #endregion

        #region Lifecycle
        /// <summary>
        /// Connects to the focuser if needed and loads its present settings into the form.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                if (!FocuserConnected) Focuser.Connected = true;

                if (FocuserConnected)
                {
                    Nickname = Focuser.Nickname;
                    // DeviceType is set before MaximumPosition on purpose: its setter fills in
                    // 65535 while MaximumPosition is still 0, and the next line then replaces that
                    // with the device's real MaxStep.
                    DeviceType = Focuser.DeviceType;
                    TemperatureOffset = Focuser.TemperatureOffset;
                    MaximumPosition = Focuser.MaxStep;
                    // The sync field starts at the middle of the travel range, e.g. a MaxStep of
                    // 65535 gives 32767 through integer division.
                    SyncPosition = MaximumPosition / 2;
                    BacklashCompensationEnabled = Focuser.BacklashCompEnabled;
                    BacklashSteps = Focuser.BacklashCompSteps;
                    StepSize = Focuser.StepSize;
                    Reverse = Focuser.Reverse;
                    TCMode = Focuser.TempCompMode;
                    TCModeDesc = Focuser.GetTempCoeffName(TCMode);
                    TCAtStart = Focuser.TempCompAtStart;
                }
                StateHasChanged();
                base.OnInitialized();
            }
            catch (Exception e)
            {
                DisplayError(e.Message);
                Return();
            }
        }
        /// <summary>
        /// Redirects to the default instance when the requested focuser belongs to no known hub.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            // Two focusers share one hub, so the hub key is FocuserID / 2; e.g. FocuserID 5 looks
            // up hub 2. This runs after every render, not only the first.
            if (!HubStorage.Hubs.ContainsKey(FocuserID / 2))
            {
                DisplayError("Unknown focuser requested, redirecting to default");
                NavigationManager.NavigateTo("/instancesettings/0");
            }
            base.OnAfterRender(firstRender);
        }
        #endregion

        #region Layout
        /// <summary>
        /// Builds the settings form.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers passed to the builder must stay fixed literals per position in this
            // method. The renderer diffs on them, so renumbering or reusing them elsewhere breaks
            // updates.
            var factory = EventCallback.Factory;
            // The invariant culture keeps a '.' decimal separator for the number inputs, which is
            // what the browser sends back.
            var culture = CultureInfo.InvariantCulture;

            builder.OpenElement(0, "body");
            builder.OpenElement(1, "fieldset");

            builder.OpenElement(2, "legend");
            builder.AddContent(3, "Focuser ");
            builder.AddContent(4, FocuserNumber);
            builder.AddContent(5, " Settings");
            builder.CloseElement();
            builder.AddMarkupContent(6, "\n        ");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "grid-container-two");

            // Nickname
            builder.AddMarkupContent(9, "<div class=\"grid-item-right\"><span>Nickname:</span></div>\n            ");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "grid-item-left");
            builder.OpenElement(12, "input");
            builder.AddAttribute(13, "type", "text");
            builder.AddAttribute(14, "name", "fname");
            builder.AddAttribute(15, "maxlength", "16");
            builder.AddAttribute(16, "style", "width:21ch;");
            builder.AddAttribute(17, "value", BindConverter.FormatValue(Nickname));
            builder.AddAttribute(18, "onchange", factory.CreateBinder(this, value => Nickname = value, Nickname));
            // Tells the renderer that this binder updates "value", so edits in the browser are not
            // overwritten by a stale attribute on the next render.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(19, "\n\n            ");

            // Focuser type
            builder.AddMarkupContent(20, "<div class=\"grid-item-right\"><span>Focuser Type:</span></div>\n            ");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "grid-item-left");
            builder.OpenElement(23, "select");
            builder.AddAttribute(24, "id", "devicetype");
            builder.AddAttribute(25, "style", "width:100%;max-width:21ch;");
            builder.AddAttribute(26, "value", BindConverter.FormatValue(DeviceType));
            builder.AddAttribute(27, "onchange", factory.CreateBinder(this, value => DeviceType = value, DeviceType));
            builder.SetUpdatesAttributeName("value");
            // Every option reuses sequence numbers 28 to 30. This is allowed because they come
            // from the same place in a loop.
            foreach (FocuserType type in DeviceTypes)
            {
                builder.OpenElement(28, "option");
                builder.AddAttribute(29, "value", type.Designator);
                builder.AddContent(30, type.Description);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(31, "\n\n            ");

            // Home or sync
            builder.AddMarkupContent(32, "<div class=\"grid-item-right\"><span>Home or Sync:</span></div>\n            ");
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "grid-item-left");
            // Homing devices get a Home button. All others get a sync position field plus a Sync
            // button, and never both.
            if (CanHome)
            {
                builder.OpenElement(35, "button");
                builder.AddAttribute(36, "onclick", factory.Create<MouseEventArgs>(this, Home));
                builder.AddAttribute(37, "style", "min-width:9ch; vertical-align:middle;");
                builder.AddAttribute(38, "class", "button-100");
                builder.AddContent(39, "Home");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(40, "input");
                builder.AddAttribute(41, "type", "number");
                builder.AddAttribute(42, "id", "sync");
                builder.AddAttribute(43, "name", "sync");
                builder.AddAttribute(44, "class", "number-narrow");
                builder.AddAttribute(45, "min", "0");
                // The sync upper limit follows the current MaximumPosition on the form, not the
                // stored device value.
                builder.AddAttribute(46, "max", MaximumPosition);
                builder.AddAttribute(47, "value", BindConverter.FormatValue(SyncPosition, culture));
                builder.AddAttribute(48, "onchange", factory.CreateBinder(this, value => SyncPosition = value, SyncPosition, culture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(49, "\n                    ");
                builder.OpenElement(50, "button");
                builder.AddAttribute(51, "onclick", factory.Create<MouseEventArgs>(this, Sync));
                builder.AddAttribute(52, "style", "min-width:9ch; vertical-align:middle;");
                builder.AddAttribute(53, "class", "button-100");
                builder.AddContent(54, "Sync");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(55, "\n\n            ");

            // Max position
            builder.AddMarkupContent(56, "<div class=\"grid-item-right\"><span>Max. Position:</span></div>\n            ");
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "grid-item-left");
            builder.OpenElement(59, "input");
            builder.AddAttribute(60, "type", "number");
            builder.AddAttribute(61, "id", "maxposition");
            builder.AddAttribute(62, "name", "maxposition");
            builder.AddAttribute(63, "class", "number-narrow");
            builder.AddAttribute(64, "min", "0");
            builder.AddAttribute(65, "max", "999999");
            // Homing types (CanHome true) report their own travel, so the maximum and the reversal
            // checkbox are read-only for them.
            builder.AddAttribute(66, "disabled", CannotSetMax);
            builder.AddAttribute(67, "value", BindConverter.FormatValue(MaximumPosition, culture));
            builder.AddAttribute(68, "onchange", factory.CreateBinder(this, value => MaximumPosition = value, MaximumPosition, culture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(69, "\n\n            ");

            // Step size
            builder.AddMarkupContent(70, "<div class=\"grid-item-right\"><span>Step Size:</span></div>\n            ");
            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "grid-item-left");
            builder.OpenElement(73, "input");
            builder.AddAttribute(74, "type", "number");
            builder.AddAttribute(75, "step", "0.001");
            builder.AddAttribute(76, "id", "stepsize");
            builder.AddAttribute(77, "name", "stepsize");
            builder.AddAttribute(78, "class", "number-narrow");
            builder.AddAttribute(79, "min", "0.001");
            builder.AddAttribute(80, "max", "65.5");
            builder.AddAttribute(81, "value", BindConverter.FormatValue(StepSize, culture));
            builder.AddAttribute(82, "onchange", factory.CreateBinder(this, value => StepSize = value, StepSize, culture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(83, "\n\n            ");

            // Backlash compensation
            builder.AddMarkupContent(84, "<div class=\"grid-item-right\"><span>Backlash Comp.:</span></div>\n            ");
            builder.OpenElement(85, "div");
            builder.AddAttribute(86, "class", "grid-item-left");
            builder.OpenElement(87, "input");
            builder.AddAttribute(88, "type", "checkbox");
            builder.AddAttribute(89, "id", "backlashcompenabled");
            builder.AddAttribute(90, "name", "backlashcompenabled");
            builder.AddAttribute(91, "checked", BindConverter.FormatValue(BacklashCompensationEnabled));
            builder.AddAttribute(92, "onchange", factory.CreateBinder(this, value => BacklashCompensationEnabled = value, BacklashCompensationEnabled));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(93, "\n\n            ");

            // Backlash steps
            builder.AddMarkupContent(94, "<div class=\"grid-item-right\"><span>Backlash Steps:</span></div>\n            ");
            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "class", "grid-item-left");
            builder.OpenElement(97, "input");
            builder.AddAttribute(98, "type", "number");
            builder.AddAttribute(99, "id", "backlashsteps");
            builder.AddAttribute(100, "name", "backlashsteps");
            builder.AddAttribute(101, "class", "number-narrow");
            builder.AddAttribute(102, "min", "0");
            builder.AddAttribute(103, "max", "255");
            builder.AddAttribute(104, "value", BindConverter.FormatValue<uint>(BacklashSteps, culture));
            builder.AddAttribute(105, "onchange", factory.CreateBinder<uint>(this, value => BacklashSteps = value, BacklashSteps, culture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(106, "\n\n            ");

            // Reverse
            builder.AddMarkupContent(107, "<div class=\"grid-item-right\"><span>Reverse:</span></div>\n            ");
            builder.OpenElement(108, "div");
            builder.AddAttribute(109, "class", "grid-item-left");
            builder.OpenElement(110, "input");
            builder.AddAttribute(111, "type", "checkbox");
            builder.AddAttribute(112, "id", "reverse");
            builder.AddAttribute(113, "name", "reverse");
            builder.AddAttribute(114, "disabled", CannotSetMax);
            builder.AddAttribute(115, "checked", BindConverter.FormatValue(Reverse));
            builder.AddAttribute(116, "onchange", factory.CreateBinder(this, value => Reverse = value, Reverse));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(117, "\n\n            ");

            // Temperature offset
            builder.AddMarkupContent(118, "<div class=\"grid-item-right\"><span>Temp. Offset:</span></div>\n            ");
            builder.OpenElement(119, "div");
            builder.AddAttribute(120, "class", "grid-item-left");
            builder.OpenElement(121, "input");
            builder.AddAttribute(122, "type", "number");
            builder.AddAttribute(123, "step", "0.1");
            builder.AddAttribute(124, "id", "temperatureoffset");
            builder.AddAttribute(125, "name", "temperatureoffset");
            builder.AddAttribute(126, "class", "number-narrow");
            builder.AddAttribute(127, "min", "-10.0");
            builder.AddAttribute(128, "max", "10.0");
            builder.AddAttribute(129, "value", BindConverter.FormatValue(TemperatureOffset, culture));
            builder.AddAttribute(130, "onchange", factory.CreateBinder(this, value => TemperatureOffset = value, TemperatureOffset, culture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(131, "\n\n            ");

            // Temp comp mode
            builder.AddMarkupContent(132, "<div class=\"grid-item-right\"><span>TC Mode:</span></div>\n            ");
            builder.OpenElement(133, "div");
            builder.AddAttribute(134, "class", "grid-item-left");
            builder.OpenElement(135, "span");
            builder.AddContent(136, TCMode);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(137, "\n\n            ");

            // Temp comp description
            builder.AddMarkupContent(138, "<div class=\"grid-item-right\"><span>Description:</span></div>\n            ");
            builder.OpenElement(139, "div");
            builder.AddAttribute(140, "class", "grid-item-left");
            builder.OpenElement(141, "span");
            builder.AddContent(142, TCModeDesc);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(143, "\n\n            ");

            // Temp comp at start
            builder.AddMarkupContent(144, "<div class=\"grid-item-right\"><span>TC At Start:</span></div>\n            ");
            builder.OpenElement(145, "div");
            builder.AddAttribute(146, "class", "grid-item-left");
            builder.OpenElement(147, "input");
            builder.AddAttribute(148, "type", "checkbox");
            builder.AddAttribute(149, "id", "tcatstart");
            builder.AddAttribute(150, "name", "tcatstart");
            builder.AddAttribute(151, "checked", BindConverter.FormatValue(TCAtStart));
            builder.AddAttribute(152, "onchange", factory.CreateBinder(this, value => TCAtStart = value, TCAtStart));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(153, "\n\n            ");

            // Temp comp setup
            builder.AddMarkupContent(154, "<div class=\"grid-item-right\"><span>TC Setup:</span></div>\n            ");
            builder.OpenElement(155, "div");
            builder.AddAttribute(156, "class", "grid-item-left");
            builder.OpenElement(157, "button");
            builder.AddAttribute(158, "onclick", factory.Create<MouseEventArgs>(this, SetupTempComp));
            builder.AddAttribute(159, "style", "min-width:9ch; vertical-align:middle;");
            builder.AddAttribute(160, "class", "button-140");
            builder.AddContent(161, "Temp. Comp.");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(162, "\n\n            ");

            // Reset
            builder.AddMarkupContent(163, "<div class=\"grid-item-right\"><span>Reset focuser:</span></div>\n            ");
            builder.OpenElement(164, "div");
            builder.AddAttribute(165, "class", "grid-item-left");
            builder.OpenElement(166, "button");
            builder.AddAttribute(167, "onclick", factory.Create<MouseEventArgs>(this, Reset));
            builder.AddAttribute(168, "style", "min-width:9ch; vertical-align:middle;");
            builder.AddAttribute(169, "class", "button-140");
            // ResetDisabled is true while the checkbox is clear, which keeps Reset disabled until
            // the user ticks the box beside it.
            builder.AddAttribute(170, "disabled", ResetDisabled);
            builder.AddContent(171, "Reset");
            builder.CloseElement();
            builder.AddMarkupContent(172, "\n                ");
            builder.OpenElement(173, "input");
            builder.AddAttribute(174, "type", "checkbox");
            builder.AddAttribute(175, "id", "reset");
            builder.AddAttribute(176, "name", "reset");
            builder.AddAttribute(177, "checked", BindConverter.FormatValue(ResetEnabled));
            builder.AddAttribute(178, "onchange", factory.CreateBinder(this, value => ResetEnabled = value, ResetEnabled));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(179, "\n\n            ");

            // Cancel and save
            builder.OpenElement(180, "div");
            builder.AddAttribute(181, "class", "grid-item-left");
            builder.OpenElement(182, "button");
            builder.AddAttribute(183, "onclick", factory.Create<MouseEventArgs>(this, Return));
            builder.AddAttribute(184, "style", "min-width:12ch; vertical-align:middle;");
            builder.AddContent(185, "Cancel");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(186, "\n            ");
            builder.OpenElement(187, "div");
            builder.AddAttribute(188, "class", "grid-item-right");
            builder.OpenElement(189, "button");
            builder.AddAttribute(190, "onclick", factory.Create<MouseEventArgs>(this, Save));
            builder.AddAttribute(191, "style", "min-width:12ch; vertical-align:middle;");
            builder.AddContent(192, "Save");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        #endregion

        #region Navigation Manager
        /// <summary>
        /// Injected instance of the navigation manage on the DI framework. This is used to navigate back to the settings when the user exits this page.
        /// </summary>
        [Inject] NavigationManager NavigationManager { get; set; }
        #endregion

        #region Temp Comp Command
        /// <summary>
        /// Command that is executed when the TemComp button is selected. This causes a redirect to the temp comp settings.
        /// </summary>
        public void SetupTempComp()
        {
            // A relative path, resolved against the app's base URI, that carries the same
            // FocuserID to the temperature compensation page.
            NavigationManager.NavigateTo($"tempcomp/{FocuserID}");
        }
        #endregion

        #region Sync Command
        /// <summary>
        /// Command executed when the Sync button is pressed. This sends the sync command with the selected position to the instrument.
        /// </summary>
        public void Sync() 
        {
            try
            {
                // Accepts 0 through MaximumPosition inclusive; e.g. with a maximum of 65535, a
                // position of 65536 is refused with a warning and nothing is sent.
                if (SyncPosition > MaximumPosition || SyncPosition < 0) DisplayWarning($"The Sync position must be between {0} and {MaximumPosition}");
                else { Focuser.Sync(SyncPosition); }
            }
            catch (Exception e) { DisplayError(e.Message); }
        }
        #endregion

        #region Home Command
        /// <summary>
        /// Command executed when the home button is pressed. This sends the command to rotate the instrument to the default position.
        /// </summary>
        public void Home()
        {
            try
            {
                // Does nothing when the focuser is not connected; no message is shown in that
                // case.
                if (FocuserConnected) Focuser.Home();
            }
            catch (Exception e) { DisplayError(e.Message); }
        }
        #endregion

        #region Reset Command
        /// <summary>
        /// Command executed when the Reset button is pressed. This command sends the reset command to the Focuser and reports back success, or failure.
        /// </summary>
        public void Reset()
        {
            try
            {
                // Only after the reset succeeds does the page report success and leave. On an
                // exception the user stays on the page with the error shown.
                Focuser.ResetDefaults();
                DisplaySuccess("Focuser has been reset to defaults.");
                Return();
            }
            catch (Exception e) { DisplayError(e.Message); }
        }
        #endregion

        #region Save Command
        /// <summary>
        /// The command executed when the save button is pressed. This performs a series of validations and then sets all the parameters to the Focuser instrument.
        /// </summary>
        public void Save()
        {
            try
            {
                // Connects first so that the comparisons below read the device's current values.
                if(!FocuserConnected) Focuser.Connected = true;
                
                // All checks run before any write, so a rejected form sends nothing to the
                // focuser.
                if (!ValidateNickname()) return;

                // The selected designator must be one of the types offered for this focuser.
                if (!DeviceTypes.Any(t => t.Designator == DeviceType))
                {
                    DisplayWarning("Selected device type is not availible for this device.");
                    return;
                }

                if (TemperatureOffset < -10.0 || TemperatureOffset > 10.0)
                {
                    DisplayWarning("Temperature offset should be between -10 and 10");
                    return;
                }

                // Accepts 1 through 999999, matching the input's upper limit.
                if (MaximumPosition < 1 || MaximumPosition > 999999)
                {
                    DisplayWarning("The Max Position should be between 0 and 999999");
                    return;
                }

                if (BacklashSteps < 0 || BacklashSteps > 255)
                {
                    DisplayWarning("Backlash Steps should be between 0 and 255");
                    return;
                }

                // Each setting is written only when it differs from the device's value, so
                // unchanged fields send no command.
                if (Nickname != Focuser.Nickname) Focuser.Nickname = Nickname;
                if (DeviceType != Focuser.DeviceType) Focuser.DeviceType = DeviceType;

                if (TemperatureOffset != Focuser.TemperatureOffset) Focuser.TemperatureOffset = TemperatureOffset;

                if (MaximumPosition != Focuser.MaxStep) Focuser.SetMaxStep(MaximumPosition);

                if (BacklashCompensationEnabled != Focuser.BacklashCompEnabled) Focuser.BacklashCompEnabled = BacklashCompensationEnabled;

                if (BacklashSteps != Focuser.BacklashCompSteps) Focuser.BacklashCompSteps = BacklashSteps;

                if (Reverse != Focuser.Reverse) Focuser.Reverse = Reverse;

                if (TCAtStart != Focuser.TempCompAtStart) Focuser.TempCompAtStart = TCAtStart;

                if (StepSize != Focuser.StepSize) Focuser.StepSize = StepSize;

                // Blocks the handling thread for one second before the success message appears.
                System.Threading.Thread.Sleep(1000);
                DisplaySuccess("Settings saved!");
            }
            catch (Exception e) { DisplayError(e.Message); }
        }
        /// <summary>
        /// Used to validate the selected nickname for this instrument. The nickname may not exceed 16 characters, it may only contain ASCII characters, and it cannot contain &lt; or &gt;.
        /// </summary>
        /// <returns></returns>
        private bool ValidateNickname()
        {
            // Valid nicknames are 3 to 16 characters long, contain no '<' or '>', and use only
            // ASCII (code 0x7F or below); e.g. "Main" passes, while "ab" and "Fokus<1>" are
            // refused.
            if (Nickname.Length > 16) { DisplayWarning("The nickname must be less then 16 characters"); return false; } //This should be an impossible state because the input does not allow more then 16 characters.
            else if (Nickname.Length < 3) { DisplayWarning("The nickname must be at least 3 characters"); return false; }
            else if (Nickname.Contains('<') || Nickname.Contains('>')) { DisplayWarning("The nickname must not contain < or >"); return false; }
            else
            {
                foreach (char c in Nickname)
                {
                    // Any character above 0x7F, such as an accented letter, fails the whole
                    // nickname at the first occurrence.
                    if (c > 0x7f) { DisplayWarning("The nickname may only contian ASCII characters"); return false; }
                }
                return true;
            }
        }
        #endregion

        #region Cancel Command
        /// <summary>
        /// The command executed when the Cancel button is pressed. This command returns the user home.
        /// </summary>
        private void Return()
        {
            // Returns to the hub that owns this focuser; e.g. FocuserID 5 gives 5 / 2.0 = 2.5,
            // floored to hub 2.
            NavigationManager.NavigateTo($"instancesettings/{Math.Floor((double)FocuserID/ 2.0)}");
        }
        #endregion

        #region Toast Notifications
        /// <summary>
        /// The Injected instance of the toastuser interface and Blazored toast services. This is used to raise notifications about the state of the command execution.
        /// </summary>
        [Inject] private IToastService toastService { get; set; }
        /// <summary>
        /// Display an error message indicating a command has failed to execute or another failure has been detected.
        /// </summary>
        /// <param name="message">The message to be displayed in the error notification.</param>
        private void DisplayError(string message)
        {
            // The empty string is passed as the toast heading, so only the message is shown.
            toastService.ShowError(message, "");
        }
        /// <summary>
        /// Display an warning message indicating a command was not executed or cannot be finished without further action.
        /// </summary>
        /// <param name="message"></param>
        private void DisplayWarning(string message)
        {
            toastService.ShowWarning(message, "");
        }
        /// <summary>
        /// Displayed a sucess notification indicating that a command has been successfully completed by the configured focuser.
        /// </summary>
        /// <param name="message"></param>
        private void DisplaySuccess(string message)
        {
            toastService.ShowSuccess(message, "");
        }
        #endregion
    }
}
