/*
 * Handles a GET to the logout page by removing the cookie sign-in and sending the browser back to
 * the site root.
 */
using System.Threading.Tasks;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using System.Security.Claims;

namespace FocusLynx.Alpaca {
    public class LogoutModel : PageModel {
        public async Task<IActionResult> OnGetAsync() {
            // Uses the same "Cookies" scheme name that the login page signs in with.
            await HttpContext.SignOutAsync("Cookies");

            // Redirect to the root URL
            return LocalRedirect(Url.Content("~/"));
        }
    }
}
