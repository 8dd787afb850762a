/*
 * Checks that the pages answer bad input with a message: unknown IDs redirect to the default page,
 * and an invalid IP address is refused without sending or navigating. It also checks that the
 * first hub is kept.
 */
using FocusLynx.Alpaca.Alpaca.Server.Pages;
using FocusLynx.Alpaca.Pages;
using Jalrobex.FocusLynx;
using Xunit;

namespace FocusLynx.Tests
{
    /// <summary>
    /// The harmless mistakes the pages check for.
    /// </summary>
    public class PageMistakeTests : PageTestContext
    {
        [Fact]
        public void AnUnknownFocuserOrHubRedirectsWithAMessage()
        {
            // 41 and 20 match no focuser or hub here, so each page redirects to its ID 0.
            var focuserPage = Page<FocuserControl>(nameof(FocuserControl.FocuserID), 41);
            Assert.Contains("Unknown focuser requested, redirecting to default", focuserPage.Markup);
            Assert.EndsWith("/focuslynxfocuser/0", Uri);

            var hubPage = Page<HubSettings>(nameof(HubSettings.HubID), 20);
            Assert.Contains("Unknown Hub Requested, redirecting to default", hubPage.Markup);
            Assert.EndsWith("/instancesettings/0", Uri);
        }

        [Fact]
        public void AnInvalidAddressWarnsAndSendsNothing()
        {
            var page = Page<WiredIP>("HubID", 0);
            // Recorded first so the assert can show the failed save left it unchanged.
            var staticIP = FirstHub.LastHubIPSettings.StaticIP;

            // 300 is outside a byte's 0 to 255 range, so the address cannot be parsed.
            Change(page, ".main input", "10.0.300.1", 0);
            Click(page, "Save");

            Assert.Contains("Error processing the IP Address, it may be invalid", page.Markup);
            Assert.True(FirstHub.IsHubConnected);
            Assert.DoesNotContain("instancesettings", Uri);
            Assert.Equal(staticIP, FirstHub.LastHubIPSettings.StaticIP);
        }

        [Fact]
        public void TheFirstHubCannotBeRemoved()
        {
            // Leaves only key 0, so the only hub Remove can pick is the first one.
            foreach (var key in HubStorage.Hubs.GetKeys())
            {
                if (key != 0) HubStorage.RemoveInstance(key);
            }
            var page = Page<Hubs>();

            Change(page, ".main input[type=checkbox]", true);
            Click(page, "Remove");

            Assert.Contains("You cannont remove the default hub.", page.Markup);
            Assert.True(HubStorage.Hubs.ContainsKey(0));
        }
    }
}
