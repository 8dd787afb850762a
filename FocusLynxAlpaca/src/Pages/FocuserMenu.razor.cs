/*
 * Renders one navigation list item that links to a focuser page, with an elevator icon and a
 * label. BuildRenderTree emits an li wrapping a NavLink, taking its href from Link and its text
 * from DisplayText, and both of those come from the parameters the parent sets.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace FocusLynx.Alpaca.Pages
{
    public class FocuserMenu : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers 0 to 7 are fixed per call site so the renderer can match frames
            // across renders, so keep them constant and unique when editing.
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", "nav-item px-3");
            builder.OpenComponent<NavLink>(2);
            builder.AddAttribute(3, "class", "nav-link");
            builder.AddAttribute(4, "href", Link);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(6, "<span class=\"oi oi-elevator\" aria-hidden=\"true\"></span>");
                content.AddContent(7, DisplayText);
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        [Parameter]
        public int FocuserID { get; set; }

        [Parameter]
        public int FocuserHubNumber { get; set; }

        [Parameter]
        public string Text { get; set; }

        public string DisplayText
        {
            get
            {
                // A non-empty Text always wins. Otherwise FocuserID 0 gives "Radian", FocuserID 3
                // with hub 2 gives "New Focuser 2", and a hub number of 1 or less gives "New
                // Focuser".
                if (Text != null && Text != string.Empty)
                {
                    return Text;
                }
                if (FocuserID == 0)
                {
                    return "Radian";
                }
                if (FocuserHubNumber > 1)
                {
                    return "New Focuser " + FocuserHubNumber;
                }
                return "New Focuser";
            }
        }

        /// <summary>
        /// For example, FocuserID 3 yields "focuser/3", a relative link.
        /// </summary>
        public string Link => "focuser/" + FocuserID;
    }
}
