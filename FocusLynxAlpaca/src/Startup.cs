/*
 * Configures the ASP.NET Core host for the server: Razor Pages, server-side Blazor, MVC
 * controllers, cookie authentication and toast notifications. It then builds the request pipeline.
 * After configuration it records the addresses the server listens on. It also hooks logging, and
 * an optional browser launch, to the application's start and stop events. `Addresses` and the
 * stored `lifetime` are left in static members for other code to read.
 */
using Blazored.Toast;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Authentication.Cookies;
using FocusLynx.Alpaca.Data;
using Microsoft.AspNetCore.Mvc.Filters;
using Serilog;
using Microsoft.AspNetCore.Authentication;
using System.Net.Sockets;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;

namespace FocusLynx.Alpaca
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }
        /// <summary>
        /// Set at the end of `Configure`, so it stays null until the host has run that method.
        /// </summary>
        internal static IHostApplicationLifetime lifetime;

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddRazorPages();
            services.AddServerSideBlazor();
            services.AddSingleton<MenuRefreshService>();
            services.AddMvc();

            services
              .AddAuthentication("Cookies")
              .AddCookie(options =>
              {
                  options.SlidingExpiration = true;
                  options.ExpireTimeSpan = TimeSpan.FromHours(1);
              });
            // Scoped services get one instance per HTTP request, or per Blazor circuit for Blazor
            // components.
            services.AddScoped<IUserService, UserService>();
            services.AddScoped<AuthorizationFilter>();
            services.AddBlazoredToast();

        }
        /// <summary>
        /// Filled in `Configure` from the server's address feature, and empty if the server reports
        /// no addresses.
        /// </summary>
        internal static string[] Addresses { get; private set; }
        internal static string Product { get { return "Radian"; } }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env, IHostApplicationLifetime appLifetime)
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            else
            {
                app.UseExceptionHandler("/Error");
            }
            app.UseStaticFiles();

            // Authentication and authorization sit between routing and endpoints. Authorization
            // needs the endpoint chosen by routing, and the user set by authentication, to apply
            // its rules.
            app.UseRouting();
            app.UseAuthentication();
            app.UseAuthorization();
            app.UseCookiePolicy();
            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();

                endpoints.MapBlazorHub();
                // Any path not matched by a controller or the Blazor hub is served by the `_Host`
                // page, which hosts the Blazor application.
                endpoints.MapFallbackToPage("/_Host");

            });
            var server = app.ServerFeatures.Get<IServerAddressesFeature>();
            Addresses = server.Addresses.ToArray();
            if (server.Addresses.Count > 0)
            {
                string address = server.Addresses.First();

                bool isLocalAddress = false;
                bool allowRemoteAccess = false;
                if (Uri.TryCreate(address, UriKind.Absolute, out Uri serverUri))
                {
                    try
                    {
                        // `IPAddress.Parse` throws for a host name that is neither "localhost" nor
                        // an IP literal. The `catch` below logs it and leaves both flags false.
                        if (serverUri.Host.ToLowerInvariant().Contains("localhost") || IPAddress.IsLoopback(IPAddress.Parse(serverUri.Host)))
                        {
                            isLocalAddress = true;
                            if(IPAddress.TryParse(serverUri.Host, out IPAddress parsed))
                            {
                                if(parsed.AddressFamily == AddressFamily.InterNetworkV6)
                                {
                                    if (parsed.IsIPv6LinkLocal)
                                        isLocalAddress = false;

                                    allowRemoteAccess = true;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("{Text:l}", ex.Message);
                    }
                }
                else
                {
                    // A URL that does not parse, such as one with a `*` or `+` host, is treated as
                    // allowing remote access.
                    allowRemoteAccess = address.Contains("*") || address.Contains("+");
                }
            }

            // The callback runs once the host has started listening. The browser is therefore
            // opened only when the server can answer, and it always targets localhost on the saved
            // port.
            appLifetime.ApplicationStarted.Register(() =>
            {
                Log.Information(Startup.Product + " Alpaca started.");

                try
                {
                    if (ServerSettings.Default.AutoStartBrowser)
                        BrowserHelpers.Start($"http://localhost:{ServerSettings.Default.Port}");
                }
                catch (Exception e)
                {
                    Log.Error("{Text:l}", e.Message);
                }
            });
            appLifetime.ApplicationStopping.Register(() =>
            {
                Log.Information(Startup.Product + " Alpaca is stopping...");
            });
            appLifetime.ApplicationStopped.Register(() =>
            {
                Log.Information(Startup.Product + " Alpaca stopped.");
            });
            lifetime = appLifetime;
        }
    }
}
