/*
 * Runs the Alpaca web server. It handles a reset switch, and a second launch only opens a browser
 * on the instance already running. When no `--urls` argument is given, it builds one from the
 * saved server settings. Otherwise it saves the port and remote-access choice from the argument
 * back into `ServerSettings`. It then wires `DeviceManager` to read settings on demand, constructs
 * `Server`, and runs the ASP.NET host until shutdown. `ServerSettings` is the state shared with
 * `Startup` and the rest of the program.
 */
using FocusLynx.Alpaca.Discovery;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

using Jalrobex.FocusLynx;

using Serilog;

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace FocusLynx.Alpaca
{
    public class Program
    {
        public static void Main(string[] args)
        {
            SerilogInjectable slogger = new SerilogInjectable();
            // Any argument containing `--reset` restores the default settings and exits before the
            // server or host is created.
            if (args != null && args.Any(str => str.Contains("--reset")))
            {
                Console.WriteLine("Reseting stored settings");
                Log.Information("Reseting stored settings");
                Console.WriteLine("Reseting Server settings");
                ServerSettings.Reset();
                Console.WriteLine("Settings reset, shutting down");
                Log.Information("Settings reset, shutting down");
                return;
            }
            bool autoBindSettings = false;
            try
            {
                // The process count includes this process, so a result above one means another
                // copy is running. That copy is assumed to be listening on the saved port, so this
                // copy opens a browser there and exits.
                if (System.Diagnostics.Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location)).Count() > 1)
                {

                    BrowserHelpers.Start($"http://localhost:{ServerSettings.Default.Port}");
                    return;
                }
                Log.Information("Starting Radian Focus Alpaca version " + Assembly.GetExecutingAssembly().GetName().Version.ToString(3));

                if (args == null || !args.Any(str => str.Contains("--urls")))
                {
                    if (args == null)
                        args = new string[0];
                    // Marks that the URL came from the saved settings, so the loop below does not
                    // write those same values back.
                    autoBindSettings = true;
                    Console.WriteLine("No startup url args detected, binding to saved server settings.");
                    slogger.LogMessage("No startup url args detected, binding to saved server settings.");
                    string[] argsWithUrl = new string[args.Length + 1];
                    args.CopyTo(argsWithUrl, 0);
                    string bindUrl = "--urls=http://";
                    if (ServerSettings.Default.AllowRemoteAccess)
                        bindUrl += "*";
                    else
                        bindUrl += "localhost";
                    bindUrl += ":" + ServerSettings.Default.Port.ToString();
                    Console.WriteLine("Startup URL args: " + bindUrl);
                    slogger.LogMessage("Startup URL args: " + bindUrl);
                    argsWithUrl[args.Length] = bindUrl;
                    args = argsWithUrl;
                }


                Logging.SetLogger(slogger);

                HubStorage hubStorage = new HubStorage(slogger);
                foreach (var s in args)
                {
                    slogger.LogMessage(s);
                }
                try
                {
                    foreach (string a in args.Where(a => a.Contains("--urls")))
                    {

                        ushort port = Convert.ToUInt16((a.Split(':'))[2]);
                        if (!autoBindSettings)
                        {
                            ServerSettings.Default.Port = port;
                            slogger.LogMessage($"Setting server port to {port}");
                            if (a.Contains("*")) // allow remote
                            {
                                ServerSettings.Default.AllowRemoteAccess = true;
                            }
                            else
                            {
                                // For the same example, splitting on '/' gives "localhost:5000" at
                                // index 2, and the part before ':' is the host. A host that is not
                                // a local address turns remote access on.
                                string bindAddress = a.Split('/')[2].Split(':')[0];
                                ServerSettings.Default.AllowRemoteAccess = !Server.IsLocalIpAddress(bindAddress);
                            }
                            slogger.LogMessage($"Setting remote access to {ServerSettings.Default.AllowRemoteAccess}");
                            ServerSettings.Save();
                        }
                    }
                }
                catch (Exception ex)
                {
                    slogger.LogMessage(ex);
                }
                // These are delegates rather than values, so `DeviceManager` reads the current
                // setting each time it asks. Later changes to `ServerSettings.Default` take effect
                // without re-registering.
                DeviceManager.SetLocation(() => { return ServerSettings.Default.Location; });

                DeviceManager.SetPreventDisconnects(() => { return ServerSettings.Default.PreventDisconnects; });

                DeviceManager.SetPreventDispose(() => { return ServerSettings.Default.PreventDispose; });
                try
                {
                    new Server(ServerSettings.Default.Port, true, false);
                }
                catch (Exception ex)
                {
                    slogger.LogMessage(ex);
                }
                try
                {
                    // `Run` blocks until the host shuts down. The command line, including any
                    // appended `--urls`, is passed through so the host binds to it.
                    var host = CreateHostBuilder(args).Build();
                    host.Run();
                }
                catch (Exception ex)
                {
                    slogger.LogMessage(ex);
                }
            }
            catch (Exception ex)
            {
                Log.Error("{Text:l}", ex.Message);
                Log.Error("{Text:l}", ex.StackTrace);
            }

            // Reached after the host stops or after any startup failure that was caught above.
            slogger.LogMessage("Shutting down server.");
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
             Host.CreateDefaultBuilder(args)
                 .ConfigureWebHostDefaults(webBuilder =>
                 {
                     webBuilder
                     .UseStartup<Startup>()
                     .UseContentRoot(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location))
                     .UseKestrel();
                 }
                 );
    }
}
