/*
 * Sends browsers from the site root to the page for focuser 0, and from a device's setup URL to
 * that device's page. Both actions are plain HTTP GETs marked AllowAnonymous.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using System.Net;
using static System.Net.WebRequestMethods;

namespace FocusLynx.Alpaca.Controllers
{    
    [ApiController] 
    [ServiceFilter(typeof(AuthorizationFilter))]
    public class SetupController: Controller
    {
        [AllowAnonymous]
        [Route("/")]
        [HttpGet()]
        public void MainPage()
        {
            // The relative path resolves against the request URL, and false makes this a temporary
            // redirect.
            Response.Redirect("focuser/0", false);
        }

        [AllowAnonymous]
        [Route("/setup/v1/focuser/{device_number}/setup")]
        [HttpGet]
        public void Setup(int device_number)
        {
            // For example, device 2 redirects to /focuser/2.
            Response.Redirect("/focuser/" + device_number.ToString(), false);
        }

    }
}
