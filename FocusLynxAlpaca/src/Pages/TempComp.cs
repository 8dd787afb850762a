/*
 * Lets the user edit the five temperature-compensation modes (A to E) of one focuser and pick the
 * active mode. OnInitialized connects the focuser if needed and copies every mode's description,
 * coefficient and intercept, plus the current mode, into page properties. BuildRenderTree binds
 * form inputs to those properties, so edits only change the page's copy. Save checks all values
 * and then writes them to the focuser one by one, and Cancel navigates back to the focuser
 * settings page. Outcomes are reported as toast messages, and OnAfterRender redirects away when
 * the hub derived from FocuserID is not known.
 */
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Jalrobex.FocusLynx;
using System;
using System.Globalization;

namespace FocusLynx.Alpaca.Pages
{
    /// <summary>
    /// With the bare route no id is bound, so FocuserID keeps its default of 0.
    /// </summary>
    [Route("/tempcomp/{FocuserID:int}")]
    [Route("/tempcomp")]
    public class TempComp : ComponentBase
    {
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private IToastService toastService { get; set; }

        /// <summary>
        /// Expression-bodied, so every access repeats the HubStorage lookup with the current
        /// FocuserID rather than caching a focuser.
        /// </summary>
        private TorriTor.Focuser Focuser => HubStorage.GetFocuserOrDefault(FocuserID);
        public bool FocuserConnected => Focuser.Connected;

        [Parameter]
        public int FocuserID { get; set; } = 0;

        #region Temperature Compensation Mode Configuration Parameters
        /// <summary>
        /// These hold the page's working copy of each mode; the focuser is only changed when Save
        /// succeeds.
        /// </summary>
        private string DescModeA { get; set; }
        private int CoeffModeA { get; set; }
        private int InterModeA { get; set; }

        private string DescModeB { get; set; }
        private int CoeffModeB { get; set; }
        private int InterModeB { get; set; }

        private string DescModeC { get; set; }
        private int CoeffModeC { get; set; }
        private int InterModeC { get; set; }

        private string DescModeD { get; set; }
        private int CoeffModeD { get; set; }
        private int InterModeD { get; set; }

        private string DescModeE { get; set; }
        private int CoeffModeE { get; set; }
        private int InterModeE { get; set; }

        /// <summary>
        /// Kept as a string so the select element can bind to it directly; Save sends only its
        /// first character.
        /// </summary>
        private string TCMode { get; set; }
        #endregion Temperature Compensation Mode Configuration Parameters

        #region Rendering
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Each mode block takes one even sequence number and wraps itself in a region, so the
            // helper can reuse inner sequence numbers from 0 for every mode. The setter lambdas
            // tell the helper which property each input writes back to.
            RenderModeSettings(builder, 0, "A", DescModeA, value => DescModeA = value, CoeffModeA, value => CoeffModeA = value, InterModeA, value => InterModeA = value);
            // Odd sequence numbers carry the blank-line separators between the mode fieldsets.
            builder.AddMarkupContent(1, "\n\n");
            RenderModeSettings(builder, 2, "B", DescModeB, value => DescModeB = value, CoeffModeB, value => CoeffModeB = value, InterModeB, value => InterModeB = value);
            builder.AddMarkupContent(3, "\n\n");
            RenderModeSettings(builder, 4, "C", DescModeC, value => DescModeC = value, CoeffModeC, value => CoeffModeC = value, InterModeC, value => InterModeC = value);
            builder.AddMarkupContent(5, "\n\n");
            RenderModeSettings(builder, 6, "D", DescModeD, value => DescModeD = value, CoeffModeD, value => CoeffModeD = value, InterModeD, value => InterModeD = value);
            builder.AddMarkupContent(7, "\n\n");
            RenderModeSettings(builder, 8, "E", DescModeE, value => DescModeE = value, CoeffModeE, value => CoeffModeE = value, InterModeE, value => InterModeE = value);
            builder.AddMarkupContent(9, "\n\n");

            builder.OpenElement(10, "fieldset");
            builder.AddMarkupContent(11, "<legend>Temp. Comp. Settings</legend>\n    ");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "grid-container-two");
            builder.AddMarkupContent(14, "<div class=\"grid-item-right\"><span>Mode:</span></div>\n        ");

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "grid-item-left");
            builder.OpenElement(17, "select");
            builder.AddAttribute(18, "style", "width:100%;max-width:21ch;");
            // The value attribute, the onchange binder and SetUpdatesAttributeName together give
            // two-way binding, so choosing an option assigns TCMode and the next render shows it.
            builder.AddAttribute(19, "value", BindConverter.FormatValue(TCMode));
            builder.AddAttribute(20, "onchange", EventCallback.Factory.CreateBinder(this, value => TCMode = value, TCMode));
            builder.SetUpdatesAttributeName("value");
            // The loop emits the same sequence numbers 0 to 3 on each pass, and the region keeps
            // them separate from the outer numbering.
            builder.OpenRegion(21);
            bool firstOption = true;
            foreach (string mode in new[] { "A", "B", "C", "D", "E" })
            {
                // Separators go only between options, so five options get four separators.
                if (!firstOption)
                {
                    builder.AddMarkupContent(0, "\n                ");
                }
                builder.OpenElement(1, "option");
                builder.AddAttribute(2, "value", mode);
                builder.AddContent(3, mode);
                builder.CloseElement();
                firstOption = false;
            }
            builder.CloseRegion();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(22, "\n        ");

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "grid-item-left");
            builder.OpenElement(25, "button");
            builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddAttribute(27, "style", "min-width:12ch; vertical-align:middle;");
            builder.AddContent(28, "Cancel");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(29, "\n        ");

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "grid-item-right");
            builder.OpenElement(32, "button");
            builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            builder.AddAttribute(34, "style", "min-width:12ch; vertical-align:middle;");
            builder.AddContent(35, "Save");
            builder.CloseElement();
            builder.CloseElement();

            // Closes the grid container div and then the settings fieldset opened at sequence 10.
            builder.CloseElement();
            builder.CloseElement();
        }
        /// <summary>
        /// Renders one mode's fieldset: a text input for the description followed by number inputs
        /// for the coefficient and the intercept, each bound through the supplied setter.
        /// </summary>
        private void RenderModeSettings(RenderTreeBuilder builder, int sequence, string mode, string description, Action<string> setDescription, int coefficient, Action<int> setCoefficient, int intercept, Action<int> setIntercept)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "fieldset");
            builder.AddMarkupContent(1, $"<legend>Mode {mode}:</legend>\n    ");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "grid-container-two");
            builder.AddMarkupContent(4, "<div class=\"grid-item-right\"><span>Description:</span></div>\n        ");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "grid-item-left");
            builder.OpenElement(7, "input");
            builder.AddAttribute(8, "type", "text");
            builder.AddAttribute(9, "style", "width:21ch;");
            builder.AddAttribute(10, "value", BindConverter.FormatValue(description));
            // The binder receives the current description as its existing value and calls
            // setDescription with the new text when the input changes.
            builder.AddAttribute(11, "onchange", EventCallback.Factory.CreateBinder(this, setDescription, description));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            // The min and max attributes only guide the browser; Save checks the same ranges again
            // before writing anything.
            RenderNumberSetting(builder, 12, "Coefficient", "-9999", "9999", coefficient, setCoefficient, true);
            RenderNumberSetting(builder, 13, "Intercept", "-32766", "32766", intercept, setIntercept, false);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }
        /// <summary>
        /// Each number setting gets its own region at the given sequence, so the coefficient (12)
        /// and the intercept (13) can both use inner numbers 0 to 12.
        /// </summary>
        private void RenderNumberSetting(RenderTreeBuilder builder, int sequence, string label, string min, string max, int value, Action<int> setValue, bool showUnit)
        {
            builder.OpenRegion(sequence);
            builder.AddMarkupContent(0, "\n        ");
            builder.AddMarkupContent(1, $"<div class=\"grid-item-right\"><span>{label}:</span></div>\n        ");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "grid-item-left");
            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "type", "number");
            builder.AddAttribute(6, "min", min);
            builder.AddAttribute(7, "max", max);
            builder.AddAttribute(8, "style", "width:21ch;");
            // Invariant culture keeps formatting and parsing the same in every locale, so -1234
            // always appears and parses as "-1234" with no grouping separators.
            builder.AddAttribute(9, "value", BindConverter.FormatValue(value, CultureInfo.InvariantCulture));
            builder.AddAttribute(10, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            // Only the coefficient gets the unit label of steps per degree Celsius.
            if (showUnit)
            {
                builder.AddMarkupContent(11, "\n            ");
                builder.AddMarkupContent(12, "<span>steps/&#176;C</span>");
            }
            builder.CloseElement();
            builder.CloseRegion();
        }
        #endregion Rendering

        #region Component Event Handling
        /// <summary>
        /// Loads the focuser's stored settings once, when the component is created.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                // The settings are read from the focuser, so it is connected first if it is not
                // already.
                if (!FocuserConnected)
                {
                    Focuser.Connected = true;
                }

                // Reads run in order, so if one throws, the later properties keep their defaults,
                // an error toast shows and Cancel leaves the page.
                DescModeA = Focuser.GetTempCoeffName('A');
                CoeffModeA = Focuser.GetTempCoeffValue('A');
                InterModeA = Focuser.GetTempCompIntercept('A');
                DescModeB = Focuser.GetTempCoeffName('B');
                CoeffModeB = Focuser.GetTempCoeffValue('B');
                InterModeB = Focuser.GetTempCompIntercept('B');
                DescModeC = Focuser.GetTempCoeffName('C');
                CoeffModeC = Focuser.GetTempCoeffValue('C');
                InterModeC = Focuser.GetTempCompIntercept('C');
                DescModeD = Focuser.GetTempCoeffName('D');
                CoeffModeD = Focuser.GetTempCoeffValue('D');
                InterModeD = Focuser.GetTempCompIntercept('D');
                DescModeE = Focuser.GetTempCoeffName('E');
                CoeffModeE = Focuser.GetTempCoeffValue('E');
                InterModeE = Focuser.GetTempCompIntercept('E');
                // The text must be exactly one of "A" to "E", or Save will later reject it as an
                // invalid mode.
                TCMode = Focuser.TempCompMode.ToString();
            }
            catch(Exception e)
            {
                DisplayError(e.Message);
                Cancel();
            }

            base.OnInitialized();
        }
        /// <summary>
        /// Runs after every render, not only the first, so the hub check repeats each time the page
        /// re-renders.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            // Integer division maps focuser ids to hubs: ids 0 and 1 give hub 0, and ids 2 and 3
            // give hub 1.
            if (HubStorage.Hubs.ContainsKey(FocuserID / 2) == false)
            {
                DisplayError("Unknown hub requested, redirecting to default");
                NavigationManager.NavigateTo("/instancesettings/0");
            }

            base.OnAfterRender(firstRender);
        }

        #endregion Component Event Handling
        #region Action Methods
        /// <summary>
        /// Checks all inputs before touching the focuser, then pushes every value and the mode.
        /// </summary>
        public void Save()
        {
            try
            {
                // Checks stop at the first failure, and each failing group warns and returns
                // before any write, so the focuser stays unchanged.
                if (!ValidateCoeff(CoeffModeA) ||
                    !ValidateCoeff(CoeffModeB) ||
                    !ValidateCoeff(CoeffModeC) ||
                    !ValidateCoeff(CoeffModeD) ||
                    !ValidateCoeff(CoeffModeE))
                {
                    DisplayWarning("Coefficient must be between -9999 and 9999");
                    return;
                }

                if (!ValidateIntercept(InterModeA) ||
                    !ValidateIntercept(InterModeB) ||
                    !ValidateIntercept(InterModeC) ||
                    !ValidateIntercept(InterModeD) ||
                    !ValidateIntercept(InterModeE))
                {
                    DisplayWarning("Intercept must be between -32766 and 32766");
                    return;
                }

                if(!ValidateMode(TCMode))
                {
                    DisplayWarning("Invalid mode");
                    return;
                }

                // The writes are separate calls, so if one throws, the values written before it
                // stay on the focuser and only the error message is shown.
                Focuser.SetTempCoeffName('A', DescModeA);
                Focuser.SetTempCoeff('A', CoeffModeA);
                Focuser.SetTempCompIntercept('A', InterModeA);
                Focuser.SetTempCoeffName('B', DescModeB);
                Focuser.SetTempCoeff('B', CoeffModeB);
                Focuser.SetTempCompIntercept('B', InterModeB);
                Focuser.SetTempCoeffName('C', DescModeC);
                Focuser.SetTempCoeff('C', CoeffModeC);
                Focuser.SetTempCompIntercept('C', InterModeC);
                Focuser.SetTempCoeffName('D', DescModeD);
                Focuser.SetTempCoeff('D', CoeffModeD);
                Focuser.SetTempCompIntercept('D', InterModeD);
                Focuser.SetTempCoeffName('E', DescModeE);
                Focuser.SetTempCoeff('E', CoeffModeE);
                Focuser.SetTempCompIntercept('E', InterModeE);
                // ValidateMode has already ensured a one-character string, so index 0 exists.
                Focuser.SetTempCompMode(TCMode[0]);
                DisplaySuccess("Settings saved!");
            }
            catch (Exception e)
            {
                DisplayError(e.Message);
            }
        }
        /// <summary>
        /// The exclusive bounds accept -9999 through 9999, matching the input's min and max; 9999
        /// passes and 10000 fails.
        /// </summary>
        private bool ValidateCoeff(int value)
        {
            return (value > -10000 && value < 10000);
        }
        private bool ValidateIntercept(int value)
        {
            // Accepts -32766 through 32766, the same range as the intercept input.
            return (value > -32767 && value < 32767);
        }
        /// <summary>
        /// Only the single uppercase letters A to E pass; null or a lowercase letter fails.
        /// </summary>
        private bool ValidateMode(string value)
        {
            return (value == "A" || value == "B" || value == "C" || value == "D" || value == "E");
        }
        public void Cancel()
        {
            // The path has no leading slash, so NavigationManager resolves it against the app's
            // base URI, for example focusersettings/3 for focuser 3.
            NavigationManager.NavigateTo($"focusersettings/{FocuserID}");
        }

        #endregion Action Methods
        #region Helper Methods
        /// <summary>
        /// The three display helpers send messages to the injected toast service at error, warning
        /// and success levels.
        /// </summary>
        private void DisplayError(string message)
        {
            toastService.ShowError(message);
        }
        private void DisplayWarning(string message)
        {
            toastService.ShowWarning(message);
        }
        private void DisplaySuccess(string message)
        {
            toastService.ShowSuccess(message);
        }
        #endregion Helper Methods
    }
}
