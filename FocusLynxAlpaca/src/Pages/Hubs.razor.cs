/*
 * Renders the hubs page, which adds and removes entries in the shared static HubStorage. It does
 * not use markup; it writes the page as a hand-built render tree. The Add button calls AddHub. The
 * Remove button calls RemoveHub and stays disabled until its checkbox is ticked. Both handlers
 * move SelectedHub to the last non-zero key, show a toast and call menuRefresh.Changed. Key 0 is
 * the default hub, which is never listed and never removed.
 */
using Blazored.Toast.Services;
using FocusLynx.Alpaca.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using TorriTor;
using Jalrobex.FocusLynx;
using System;
using System.Linq;

namespace FocusLynx.Alpaca.Pages
{
    [Route("/hubs")]
    public class Hubs : ComponentBase
    {
        /// <summary>
        /// Each sequence number is a fixed constant. Numbers 24 to 27 repeat on every pass of the
        /// loop, which is how Blazor's diffing expects elements in loops to be written.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Add section
            builder.OpenElement(0, "fieldset");
            builder.AddMarkupContent(1, "<legend>Add additional hubs</legend>\r\n    ");
            builder.AddMarkupContent(2, "<p>This driver can allow you to connect multiple FocusLynx Hubs and ThirdLynx modules to the same computer. Each FocusLynx Hub can control up to two focusers. Note that you only need to add additional hubs if you have additional hubs.</p>\r\n    ");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "grid-container-two");
            builder.AddMarkupContent(5, "<div class=\"grid-item-right\"><span>Add new Hub:</span></div>\r\n        ");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "grid-item-left");
            builder.OpenElement(8, "button");
            // The callback is created with this component as the receiver. Blazor therefore
            // re-renders the page after AddHub returns, including the SelectedHub change made at
            // the end of that method.
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddHub));
            builder.AddAttribute(10, "style", "min-width:12ch; vertical-align:middle;");
            builder.AddContent(11, "Add");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(12, "\r\n\r\n");

            // Remove section
            builder.OpenElement(13, "fieldset");
            builder.AddMarkupContent(14, "<legend>Remove existing hub</legend>\r\n    ");
            builder.AddMarkupContent(15, "<p>You can remove an existing Hub from here if you no longer want to attach it to this computer. You cannot remove Hub 1. Check the box to allow the removal.</p>\r\n    ");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "grid-container-two");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "grid-item-right");
            builder.OpenElement(20, "select");
            builder.AddAttribute(21, "style", "width:100%;max-width:11ch;");
            // This is a two-way binding by hand. The value is formatted for the select, the change
            // event parses the chosen value back to an int, and SetUpdatesAttributeName tells the
            // renderer which attribute the event updates.
            builder.AddAttribute(22, "value", BindConverter.FormatValue(SelectedHub));
            builder.AddAttribute(23, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => SelectedHub = value, SelectedHub));
            builder.SetUpdatesAttributeName("value");
            foreach (var d in HubStorage.Hubs)
            {
                // The default hub with key 0 is left out of the list so that it cannot be picked
                // for removal. Keys are shown one-based, so key 2 appears as "Hub 3".
                if (d.Key != 0)
                {
                    builder.OpenElement(24, "option");
                    builder.AddAttribute(25, "value", d.Key);
                    builder.AddContent(26, "Hub ");
                    builder.AddContent(27, d.Key + 1);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(28, "\r\n        ");
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "grid-item-left");
            builder.OpenElement(31, "input");
            builder.AddAttribute(32, "type", "checkbox");
            builder.AddAttribute(33, "checked", BindConverter.FormatValue(EnableRemove));
            builder.AddAttribute(34, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => EnableRemove = value, EnableRemove));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(35, "\r\n            ");
            builder.OpenElement(36, "button");
            builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveHub));
            builder.AddAttribute(38, "style", "min-width:12ch; vertical-align:middle;");
            // RemoveDisabled is the inverse of EnableRemove, so the button only becomes enabled
            // once the checkbox is ticked.
            builder.AddAttribute(39, "disabled", RemoveDisabled);
            builder.AddContent(40, "Remove");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            // On first load, when nothing is selected yet and hubs other than the default exist,
            // the last non-zero key in the collection's enumeration order is preselected. For keys
            // 0, 1 and 2 the selection is 2.
            if (this.SelectedHub == 0) 
            {
                if (HubStorage.Hubs.Count > 1)
                {
                    this.SelectedHub = HubStorage.Hubs.Where(h => h.Key != 0).Last().Key;
                }
            }
            base.OnInitialized();
        }

        private bool EnableRemove { get; set; }
        private bool RemoveDisabled { get => !EnableRemove; }

        /// <summary>
        /// If AddNewInstance throws, nothing after it runs and the exception message is shown as an
        /// error toast.
        /// </summary>
        public void AddHub()
        {
            try
            {
                HubStorage.AddNewInstance();
                StateHasChanged();
                DisplaySuccess("Added a new Hub.");
                menuRefresh.Changed();
                // After an add there are at least two hubs, so the Where clause always finds a key
                // and Last cannot throw.
                if (HubStorage.Hubs.Count > 1)
                {
                    this.SelectedHub = HubStorage.Hubs.Where(h => h.Key != 0).Last().Key;
                }
            }
            catch (Exception e)
            {
                DisplayError(e.Message);
            }
        }

        public void RemoveHub()
        {
            try
            {
                // A SelectedHub of 0 means either that the default hub is selected or that no
                // other hubs remain. Both cases lead to the warning instead of a removal.
                if (this.SelectedHub != 0)
                {
                    // When the selected key is no longer in storage, nothing is removed and no
                    // toast appears. The checkbox is still cleared below.
                    if (HubStorage.Hubs.Any(h => h.Key == this.SelectedHub)) 
                    {
                        HubStorage.RemoveInstance(this.SelectedHub);
                        DisplaySuccess("Removed hub");
                        menuRefresh.Changed();
                        if (HubStorage.Hubs.Count > 1)
                        {
                            // Selects the newest remaining non-default hub, as after adding.
                            this.SelectedHub = HubStorage.Hubs.Where(h => h.Key != 0).Last().Key;
                        }
                        else
                        {
                            // With only the default hub left the list is empty, so the selection
                            // goes back to 0 and a further Remove shows the warning.
                            this.SelectedHub = 0;
                        }
                    }
                    // Clearing the checkbox disables Remove again, so every removal needs a fresh
                    // tick.
                    this.EnableRemove = false;
                    StateHasChanged();
                }
                else
                {
                    DisplayWarning("You cannont remove the default hub.");
                }
            }
            catch (Exception e)
            {
                DisplayError(e.Message);
            }
        }

        /// <summary>
        /// This holds a key from HubStorage.Hubs. It is not the one-based number shown to the user.
        /// </summary>
        private int SelectedHub { get; set; }

        //Toast
        void DisplayError(string error)
        {
            // The second argument is an empty heading, so only the message text appears in the
            // toast.
            toastService.ShowError(error, "");
        }

        void DisplayWarning(string message)
        {
            toastService.ShowWarning(message, "");
        }

        void DisplaySuccess(string message)
        {
            toastService.ShowSuccess(message, "");
        }

        // Injection
        [Inject] MenuRefreshService menuRefresh { get; set; }
        /// <summary>
        /// Both services are set by Blazor dependency injection before the handlers can run.
        /// </summary>
        [Inject] IToastService toastService { get; set; }
    }
}
