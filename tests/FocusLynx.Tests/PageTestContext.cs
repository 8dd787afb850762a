using System;
using System.Globalization;
using System.Linq;
using AngleSharp.Dom;
using Blazored.Toast;
using FocusLynx.Alpaca.Shared;
using Bunit;
using Bunit.Rendering;
using Bunit.TestDoubles;
using FocusLynx.Alpaca.Data;
using Jalrobex.FocusLynx;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using TorriTor;

namespace FocusLynx.Tests
{
    /// <summary>
    /// Renders a page of the program with its toasts, as the layout places them, with the
    /// services Startup registers and the real HubStorage, whose first hub is set to reach the
    /// hub stand-in over the wired link. Every hub is disconnected after the test.
    /// </summary>
    public abstract class PageTestContext : BunitContext
    {
        private static readonly Lazy<HubStorage> storage = new Lazy<HubStorage>(() =>
        {
            _ = HubHelpers.StandIn;
            var hubStorage = new HubStorage();
            var hub = HubStorage.Hubs.GetValue(0);
            hub.SavedIPAddress = HubHelpers.Address;
            hub.ConnectionMethod = ConnectionMethods.WiredEthernet;
            return hubStorage;
        });

        protected PageTestContext()
        {
            _ = storage.Value;
            Services.AddBlazoredToast();
            Services.AddSingleton<MenuRefreshService>();
            Authorization = AddAuthorization();
        }

        /// <summary>
        /// Who the pages see signed in: nobody until a test says otherwise.
        /// </summary>
        protected BunitAuthorizationContext Authorization { get; }

        protected static HubRev3 FirstHub => HubStorage.Hubs.GetValue(0);

        protected string Uri => Services.GetRequiredService<NavigationManager>().Uri;

        /// <summary>
        /// The page in the program's layout, with the menu and the toasts it shows.
        /// </summary>
        protected IRenderedComponent<ContainerFragment> Page<TPage>(string parameter = null, object value = null) where TPage : IComponent
        {
            return Render(builder =>
            {
                builder.OpenComponent<MainLayout>(0);
                builder.AddAttribute(1, nameof(MainLayout.Body), (RenderFragment)(body =>
                {
                    body.OpenComponent<TPage>(0);
                    if (parameter != null) body.AddAttribute(1, parameter, value);
                    body.CloseComponent();
                }));
                builder.CloseComponent();
            });
        }

        protected static IElement Button(IRenderedComponent<ContainerFragment> page, string text)
        {
            return page.FindAll("button").First(b => b.TextContent.Trim() == text);
        }

        /// <summary>
        /// Clicks the button with the text; found and clicked in one step on the renderer, as
        /// the pages' timers render them again at any moment.
        /// </summary>
        protected static void Click(IRenderedComponent<ContainerFragment> page, string text)
        {
            page.InvokeAsync(() => Button(page, text).ClickAsync(new MouseEventArgs())).Wait();
        }

        /// <summary>
        /// Changes the value of the n-th element the selector finds, as a user's edit does.
        /// </summary>
        protected static void Change(IRenderedComponent<ContainerFragment> page, string selector, object value, int index = 0)
        {
            // The browser sends a field's text, or a checkbox's flag.
            var args = new ChangeEventArgs { Value = value is bool ? value : Convert.ToString(value, CultureInfo.InvariantCulture) };
            page.InvokeAsync(() => page.FindAll(selector)[index].ChangeAsync(args)).Wait();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            foreach (var hub in HubStorage.Hubs) hub.Value.DisconnectHub();
        }
    }
}
