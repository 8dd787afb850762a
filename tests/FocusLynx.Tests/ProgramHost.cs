using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using FocusLynx.Alpaca;

namespace FocusLynx.Tests
{
    /// <summary>
    /// Runs the program as its README starts it, Program.Main with --urls on a free port of
    /// 127.0.0.1, until the test stops it.
    /// </summary>
    internal sealed class ProgramHost
    {
        private readonly Thread main;

        internal ProgramHost()
        {
            _ = HubHelpers.StandIn;
            ServerSettings.Default.AutoStartBrowser = false;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            main = new Thread(() => Program.Main(new[] { $"--urls=http://127.0.0.1:{Port}" })) { IsBackground = true };
            main.Start();
            Client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{Port}/") };
            HubHelpers.Until(() =>
            {
                try { return Client.GetAsync("management/apiversions").Result.IsSuccessStatusCode; }
                catch (AggregateException) { return false; }
            }, "the server to answer", 30);
        }

        internal int Port { get; }

        internal HttpClient Client { get; }

        internal void Stop()
        {
            Startup.lifetime.StopApplication();
            main.Join();
        }
    }
}
