using System;
using System.Linq;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace FocusLynx.Alpaca
{
    /// <summary>
    /// While ServerSettings.Default.RequireAuth is on, lets an action not marked AllowAnonymous
    /// run only for a user signed in with the cookie or a request carrying HTTP Basic credentials
    /// that IUserService accepts; any other gets 401 with a Basic challenge.
    /// </summary>
    public class AuthorizationFilter : IAsyncAuthorizationFilter
    {
        private readonly IUserService userService;

        public AuthorizationFilter(IUserService userService)
        {
            this.userService = userService;
        }

        public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            if (!ServerSettings.Default.RequireAuth) return;
            if (context.ActionDescriptor.EndpointMetadata.OfType<IAllowAnonymous>().Any()) return;
            if (context.HttpContext.User?.Identity?.IsAuthenticated == true) return;

            if (AuthenticationHeaderValue.TryParse(context.HttpContext.Request.Headers["Authorization"], out var header)
                && header.Scheme.Equals("Basic", StringComparison.OrdinalIgnoreCase) && header.Parameter != null)
            {
                try
                {
                    var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Parameter)).Split(':', 2);
                    if (credentials.Length == 2 && await userService.Authenticate(credentials[0], credentials[1])) return;
                }
                catch (FormatException)
                {
                }
            }

            context.HttpContext.Response.Headers["WWW-Authenticate"] = "Basic realm=\"" + Startup.Product + "\"";
            context.Result = new UnauthorizedResult();
        }
    }
}
