using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Jalrobex.FocusLynx;
using Blazored.Toast.Services;
using Blazored.Toast;

namespace FocusLynx.Alpaca.Pages
{
    /// <summary>
    /// Serves the help page at /help; the text is built only from the three properties below and
    /// fixed strings.
    /// </summary>
    [Route("/help")]
    public class Help : ComponentBase
    {
        /// <summary>
        /// Platform and Family are spliced into the heading, the supported-build list and both log
        /// folder paths, so changing one changes every place they appear.
        /// </summary>
        private string Platform
        {
            get
            {
                return "Mimetor";
            }
        }
        private string Family
        {
            get
            {
                return "Focus";
            }
        }
        private string Email
        {
            get
            {
                // Shown as plain text, not as a link, because AddContent encodes it rather than
                // emitting markup.
                return "https://vendor.example/contact-us";
            }
        }
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "h1");
            __builder.AddContent(1, Platform);
            __builder.AddContent(2, " ");
            __builder.AddContent(3, Family);
            __builder.AddContent(4, " Alpaca Help");
            __builder.CloseElement();
            __builder.AddMarkupContent(5, "\n\n");
            __builder.OpenElement(6, "fieldset");
            // AddMarkupContent inserts raw HTML, so only fixed markup belongs here; values from
            // properties go through AddContent.
            __builder.AddMarkupContent(7, "<legend>Help</legend>\n    ");
            __builder.OpenElement(8, "p");
            __builder.AddContent(9, "This is the beta for the cross platform Alpaca driver for the ");
            __builder.AddContent(10, Platform);
            __builder.AddContent(11, " ");
            __builder.AddContent(12, Family);
            __builder.AddContent(13, " Family. Currently ");
            __builder.AddContent(14, Platform);
            __builder.AddContent(15, " is providing builds for: Windows (7+ 32 or 64 bit), Linux  (x64, armhf (armv7 which is found in the Raspberry Pi Model 2 and above) and aarch64) as well as macOS 10.12+.");
            __builder.CloseElement();
            __builder.AddMarkupContent(16, "\n    ");
            __builder.OpenElement(17, "p");
            // The Windows and Linux log paths are assembled as Documents/Platform/Logs/Family and
            // HOME/Platform/Logs/Family.
            __builder.AddContent(18, "Log files are automatically created and stored for 30 days. On Windows the log files are found in Documents/");
            __builder.AddContent(19, Platform);
            __builder.AddContent(20, "/Logs/");
            __builder.AddContent(21, Family);
            __builder.AddContent(22, " and on Linux the are found in HOME/");
            __builder.AddContent(23, Platform);
            __builder.AddContent(24, "/Logs/");
            __builder.AddContent(25, Family);
            __builder.AddContent(26, ".");
            __builder.CloseElement();
            __builder.AddMarkupContent(27, "\n    ");
            __builder.OpenElement(28, "p");
            __builder.AddContent(29, "If you run into issues please contact ");
            __builder.AddContent(30, Platform);
            __builder.AddContent(31, " at ");
            __builder.AddContent(32, Email);
            __builder.AddContent(33, ". Please include the OS and version you are on (and hardware if you are on a Raspberry Pi or similar board), the log file(s) showing the issue and the model of your focuser.");
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
