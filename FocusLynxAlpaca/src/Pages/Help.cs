/*
 * Renders a static help page at /help: a heading, then a fieldset with three paragraphs covering
 * supported builds, where log files are kept and how to report problems. The text is built from
 * three constant string properties spliced between literal fragments, so changing a property's
 * value changes every place it appears on the page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Jalrobex.FocusLynx;
using Blazored.Toast.Services;
using Blazored.Toast;

namespace FocusLynx.Alpaca.Pages
{
    [Route("/help")]
    public class Help : ComponentBase
    {
        /// <summary>
        /// Returns a constant that appears in the heading, in the builds paragraph, in both log
        /// paths and in the contact sentence.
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
        /// <summary>
        /// The value is added with AddContent, so it shows as escaped plain text, not as a
        /// clickable anchor.
        /// </summary>
        private string Email
        {
            get
            {
                return "https://vendor.example/contact-us";
            }
        }
        /// <summary>
        /// Each builder call carries a fixed sequence number that rises through the method. The
        /// renderer's diff matches frames by these numbers, so new content needs fresh numbers
        /// rather than reused ones.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "h1");
            builder.AddContent(1, Platform);
            builder.AddContent(2, " ");
            builder.AddContent(3, Family);
            builder.AddContent(4, " Alpaca Help");
            builder.CloseElement();
            // AddMarkupContent inserts its string as raw markup without escaping. AddContent
            // escapes its text, which is why the property values go through AddContent.
            builder.AddMarkupContent(5, "\n\n");
            builder.OpenElement(6, "fieldset");
            // The legend is inserted as a raw markup fragment inside the open fieldset rather than
            // built with OpenElement and CloseElement.
            builder.AddMarkupContent(7, "<legend>Help</legend>\n    ");
            builder.OpenElement(8, "p");
            builder.AddContent(9, "This is the beta for the cross platform Alpaca driver for the ");
            builder.AddContent(10, Platform);
            builder.AddContent(11, " ");
            builder.AddContent(12, Family);
            builder.AddContent(13, " Family. Currently ");
            builder.AddContent(14, Platform);
            builder.AddContent(15, " is providing builds for: Windows (7+ 32 or 64 bit), Linux  (x64, armhf (armv7 which is found in the Raspberry Pi Model 2 and above) and aarch64) as well as macOS 10.12+.");
            builder.CloseElement();
            builder.AddMarkupContent(16, "\n    ");
            builder.OpenElement(17, "p");
            builder.AddContent(18, "Log files are automatically created and stored for 30 days. On Windows the log files are found in Documents/");
            builder.AddContent(19, Platform);
            builder.AddContent(20, "/Logs/");
            builder.AddContent(21, Family);
            builder.AddContent(22, " and on Linux the are found in HOME/");
            builder.AddContent(23, Platform);
            builder.AddContent(24, "/Logs/");
            builder.AddContent(25, Family);
            builder.AddContent(26, ".");
            builder.CloseElement();
            builder.AddMarkupContent(27, "\n    ");
            builder.OpenElement(28, "p");
            builder.AddContent(29, "If you run into issues please contact ");
            builder.AddContent(30, Platform);
            builder.AddContent(31, " at ");
            builder.AddContent(32, Email);
            builder.AddContent(33, ". Please include the OS and version you are on (and hardware if you are on a Raspberry Pi or similar board), the log file(s) showing the issue and the model of your focuser.");
            builder.CloseElement();
            // Two closes end the last paragraph and then the fieldset. Every OpenElement above
            // needs exactly one matching CloseElement.
            builder.CloseElement();
        }
    }
}
