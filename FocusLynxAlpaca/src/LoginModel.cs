/*
 * Signs a user in with a cookie after checking the posted name and password. It first clears any
 * existing cookie sign-in. It then authenticates only when the server settings require it, and on
 * success issues a persistent cookie whose name claim is the username. Every path ends in a
 * redirect to a local return address, so failed or skipped sign-ins land back on the page without
 * a cookie.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Serilog;
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;

namespace FocusLynx.Alpaca
{
    // The sign-in form in the layout is rendered by the Blazor circuit, which holds no antiforgery
    // token to post with it.
    [AllowAnonymous, IgnoreAntiforgeryToken]
    public class LoginModel : PageModel
    {
        public string ReturnUrl { get; set; }

        private readonly IUserService _userService;

        public LoginModel(IUserService userService)
        {
            _userService = userService;
        }

        public async Task<IActionResult> OnPostAsync(string paramUsername, string paramPassword, string paramReturnUrl)
        {
            string returnUrl;
            if (Url.IsLocalUrl(paramReturnUrl))
            {
                returnUrl = Url.Content(paramReturnUrl);
            }
            else
            {
                returnUrl = Url.Content("~/");
            }

            try
            {
                // Signing out first means a failed attempt leaves the user signed out; errors from
                // this step are ignored.
                await HttpContext.SignOutAsync("Cookies");
            }
            catch
            {; }
            bool auth = false;
            try
            {
                if (ServerSettings.Default.RequireAuth)
                {
                    auth = await _userService.Authenticate(paramUsername, paramPassword);
                }
            }
            catch
            {
                return LocalRedirect(returnUrl);
            }


            // auth stays false both for rejected credentials and when authentication is not
            // required, so neither case issues a cookie.
            if (!auth) return LocalRedirect(returnUrl);

            var claims = new List<Claim>
            {
                new Claim(ClaimTypes.Name, paramUsername == null ? "Default" : paramUsername)
            };
            var claimsIdentity = new ClaimsIdentity(claims, "Cookies");

            var authProperties = new AuthenticationProperties
            {
                IsPersistent = true, RedirectUri = Request.Host.Value,
            };
            try
            {
                
                
                await HttpContext.SignInAsync("Cookies", new ClaimsPrincipal(claimsIdentity), authProperties);
            }
            catch (Exception ex) { Log.Error("{Text:l}", ex.Message); }
            
            
            return LocalRedirect(returnUrl);
        }
    }
}
