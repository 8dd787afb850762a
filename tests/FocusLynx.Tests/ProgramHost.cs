using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using FocusLynx.Alpaca;

namespace FocusLynx.Tests
{
    /// <summary>
    /// The program as its README starts it, Program.Main with --urls on a free port of 127.0.0.1,
    /// started once for the tests that talk to it over HTTP or UDP and left running.
    /// </summary>
    internal sealed class ProgramHost
    {
        private static readonly Lazy<ProgramHost> shared = new Lazy<ProgramHost>(() => new ProgramHost());

        internal static ProgramHost Shared => shared.Value;

        private ProgramHost()
        {
            _ = HubHelpers.StandIn;
            ServerSettings.Default.AutoStartBrowser = false;
            // Main sets this from --urls; a loopback address keeps the server local.
            ServerSettings.Default.AllowRemoteAccess = true;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            new Thread(() => Program.Main(new[] { $"--urls=http://127.0.0.1:{Port}" })) { IsBackground = true }.Start();
            Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri($"http://127.0.0.1:{Port}/") };
            HubHelpers.Until(() =>
            {
                try { return Client.GetAsync("management/apiversions").Result.IsSuccessStatusCode; }
                catch (AggregateException) { return false; }
            }, "the server to answer", 30);
        }

        internal int Port { get; }

        internal HttpClient Client { get; }
    }
}
