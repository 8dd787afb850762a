/*
 * Drives sign-in two ways. Some tests send real HTTP requests to the one shared running program,
 * where a cookie-keeping browser client and Basic-auth calls are each checked against the
 * RequireAuth switch. Others render the Help page in process to see what the layout offers
 * anonymous and signed-in users. Every test writes to the static ServerSettings.Default, so the
 * shared state is reset on dispose.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using FocusLynx.Alpaca;
using FocusLynx.Alpaca.Pages;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FocusLynx.Tests
{
    /// <summary>
    /// Sign-in as a browser and an Alpaca client meet it: over HTTP against the running program,
    /// and the layout as a signed-in or anonymous user sees it.
    /// </summary>
    public class SignInTests : PageTestContext
    {
        /// <summary>
        /// The connected property of focuser 0 serves as the probe for whether a caller is let
        /// through.
        /// </summary>
        private const string DeviceCall = "api/v1/focuser/0/connected?ClientID=1&ClientTransactionID=1";
        /// <summary>
        /// One server serves every test, so the settings changed here apply to it directly.
        /// </summary>
        private readonly ProgramHost host = ProgramHost.Shared;
        private readonly CookieContainer cookies = new CookieContainer();
        private readonly HttpClient browser;

        public SignInTests()
        {
            // Redirects are not followed, so the tests see each 302 and its Location. The cookie
            // container keeps whatever sign-in cookie the server issues.
            browser = new HttpClient(new HttpClientHandler { CookieContainer = cookies, AllowAutoRedirect = false }) { BaseAddress = host.Client.BaseAddress };
            // The client sends "clear skies" in plain text and is accepted, so the server compares
            // a SHA-256 hex digest of the submitted password against this stored value.
            ServerSettings.Default.Username = "astro";
            // printf %s 'clear skies' | sha256sum
            ServerSettings.Default.Password = "067d88a6390bde8a3e6313aa520fb1e05f0dc1637722135eb65558a37ac3b022";
        }

        protected override void Dispose(bool disposing)
        {
            // Leaving RequireAuth on would make later tests on the shared host get 401 responses.
            ServerSettings.Default.RequireAuth = false;
            base.Dispose(disposing);
        }

        private HttpResponseMessage SignIn(string user, string password)
        {
            // These field names match the inputs the layout renders in its login form.
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["paramUsername"] = user, ["paramPassword"] = password, ["paramReturnUrl"] = "/focuser/0"
            });
            return browser.PostAsync("login", form).Result;
        }

        private HttpResponseMessage CallWith(string user, string password)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, DeviceCall);
            // Basic credentials are base64 of "user:password", for example "astro:clear skies".
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
            return host.Client.SendAsync(request).Result;
        }

        [Fact]
        public void WithoutRequireAuthEverythingIsOpen()
        {
            ServerSettings.Default.RequireAuth = false;

            Assert.Equal(HttpStatusCode.OK, host.Client.GetAsync(DeviceCall).Result.StatusCode);
            Assert.Equal(HttpStatusCode.OK, host.Client.GetAsync("focuser/0").Result.StatusCode);
            // Page renders the component in process through the test context, not over HTTP.
            var page = Page<Help>();
            Assert.Contains("Alpaca Help", page.Markup);
            Assert.DoesNotContain("Log out", page.Markup);
            Assert.DoesNotContain("paramPassword", page.Markup);
        }

        [Fact]
        public void WithRequireAuthTheDeviceApiWantsBasicCredentials()
        {
            ServerSettings.Default.RequireAuth = true;

            var anonymous = host.Client.GetAsync(DeviceCall).Result;
            Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
            // The challenge header names the Basic scheme, so clients know to resend with
            // credentials.
            Assert.Equal("Basic", anonymous.Headers.WwwAuthenticate.ToString().Split(' ')[0]);
            // Both the name and the password must match; each one wrong on its own is refused.
            Assert.Equal(HttpStatusCode.Unauthorized, CallWith("astro", "cloudy").StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, CallWith("someone", "clear skies").StatusCode);
            Assert.Equal(HttpStatusCode.OK, CallWith("astro", "clear skies").StatusCode);
            // The management listing stays open even with auth required. The setup page redirects
            // instead of answering 401.
            Assert.Equal(HttpStatusCode.OK, host.Client.GetAsync("management/v1/configureddevices").Result.StatusCode);
            Assert.Equal(HttpStatusCode.Redirect, host.Client.GetAsync("setup/v1/focuser/0/setup").Result.StatusCode);
        }

        [Fact]
        public void SigningInThroughLoginGivesACookieAndLogoutEndsIt()
        {
            ServerSettings.Default.RequireAuth = true;

            // A wrong password still redirects to the return address but sets no cookie, so the
            // device call below stays refused.
            var refused = SignIn("astro", "cloudy");
            Assert.Equal(HttpStatusCode.Redirect, refused.StatusCode);
            Assert.Equal("/focuser/0", refused.Headers.Location.OriginalString);
            Assert.Equal(HttpStatusCode.Unauthorized, browser.GetAsync(DeviceCall).Result.StatusCode);

            // The password is taken from the posted form only, never from the address.
            browser.GetAsync("login?paramUsername=astro&paramPassword=clear+skies&paramReturnUrl=/focuser/0").Wait();
            Assert.Empty(cookies.GetCookies(host.Client.BaseAddress));
            Assert.Equal(HttpStatusCode.Unauthorized, browser.GetAsync(DeviceCall).Result.StatusCode);

            var signedIn = SignIn("astro", "clear skies");
            Assert.Equal("/focuser/0", signedIn.Headers.Location.OriginalString);
            // The cookie alone now admits the browser client to the device API, with no Basic
            // header.
            Assert.NotEmpty(cookies.GetCookies(host.Client.BaseAddress));
            Assert.Equal(HttpStatusCode.OK, browser.GetAsync(DeviceCall).Result.StatusCode);

            // Logging out redirects and makes the stored cookie stop working.
            var signedOut = browser.GetAsync("logout").Result;
            Assert.Equal(HttpStatusCode.Redirect, signedOut.StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, browser.GetAsync(DeviceCall).Result.StatusCode);
        }

        [Fact]
        public void TheLayoutAsksForSignInUntilSignedIn()
        {
            ServerSettings.Default.RequireAuth = true;
            // The current address decides the return URL the login form carries.
            Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>().NavigateTo("focuser/0");

            var anonymous = Page<Help>();
            // Anonymous users get the login form in place of the page content.
            Assert.DoesNotContain("Alpaca Help", anonymous.Markup);
            Assert.Contains("method=\"post\" action=\"login\"", anonymous.Markup);
            Assert.Contains("name=\"paramUsername\"", anonymous.Markup);
            Assert.Contains("name=\"paramPassword\"", anonymous.Markup);
            Assert.Contains("name=\"paramReturnUrl\" value=\"/focuser/0\"", anonymous.Markup);

            // Marks the test context as signed in, so the next render shows the content and a
            // logout link.
            Authorization.SetAuthorized("astro");
            var signedIn = Page<Help>();
            Assert.Contains("Alpaca Help", signedIn.Markup);
            Assert.Contains("href=\"logout\"", signedIn.Markup);
        }
    }
}
