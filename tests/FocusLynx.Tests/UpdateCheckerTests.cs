/*
 * Runs UpdateChecker against a fake HTTP proxy on loopback. The proxy answers every request with a
 * version document, whatever address was asked for. Setting HttpClient.DefaultProxy routes the
 * checker's request through it. The served version is changed between two checkers: 9.4.2 must be
 * reported as newer, and the program's own version must not.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using FocusLynx.Alpaca;
using Xunit;

namespace FocusLynx.Tests
{
    /// <summary>
    /// The update check as DeviceManager starts it, with the version file at the code's own address
    /// served through a proxy on loopback that answers every request with that file.
    /// </summary>
    public class UpdateCheckerTests
    {
        /// <summary>
        /// The placeholder fills both the version and the download link, so "9.4.2" yields
        /// ".../radian-9.4.2".
        /// </summary>
        private const string VersionFile = "<versionGetter><RadianFocusAlpaca><version>{0}</version>" +
            "<url>http://www.fabrikam.example/downloads/radian-{0}</url></RadianFocusAlpaca></versionGetter>";

        [Fact]
        public void ANewerVersionOnTheWebsiteIsReportedAndAnOlderOneIsNot()
        {
            // Port 0 lets the system choose a free port, read back below for the proxy address.
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            var served = string.Format(VersionFile, "9.4.2");
            // The closure captures served, so each later connection sends whatever value it holds
            // at that moment.
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    using var client = await proxy.AcceptTcpClientAsync();
                    var stream = client.GetStream();
                    var request = new StringBuilder();
                    var buffer = new byte[4096];
                    // Reads until the blank line that ends the request headers; the request itself
                    // is ignored.
                    while (!request.ToString().Contains("\r\n\r\n"))
                        request.Append(Encoding.ASCII.GetString(buffer, 0, await stream.ReadAsync(buffer)));
                    var body = Encoding.UTF8.GetBytes(served);
                    // Content-Length and Connection: close let the client know where the body ends
                    // on this one-shot connection.
                    var head = $"HTTP/1.1 200 OK\r\nContent-Type: text/xml\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n";
                    await stream.WriteAsync(Encoding.ASCII.GetBytes(head));
                    await stream.WriteAsync(body);
                }
            });
            // DefaultProxy is process-wide, so it is saved here and restored in finally.
            var kept = HttpClient.DefaultProxy;
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port);
            try
            {
                var version = typeof(DeviceManager).Assembly.GetName().Version;
                var newer = new UpdateChecker(version, "RadianFocusAlpaca");
                // The checker works in the background, so the test polls until it reports the
                // newer version.
                HubHelpers.Until(() => newer.NewVersionAvailable, "the newer version");
                Assert.Equal(new Version(9, 4, 2), newer.LatestVersion);
                Assert.Equal("http://www.fabrikam.example/downloads/radian-9.4.2", newer.Url);

                // ToString(3) gives major.minor.build, matching the three-part form of the served
                // version.
                served = string.Format(VersionFile, version.ToString(3));
                var same = new UpdateChecker(version, "RadianFocusAlpaca");
                // A false NewVersionAvailable cannot be waited for, so the test waits for
                // SearchComplete before checking it.
                HubHelpers.Until(() => same.SearchComplete, "the lookup");
                Assert.False(same.NewVersionAvailable);
            }
            finally
            {
                HttpClient.DefaultProxy = kept;
                proxy.Stop();
            }
        }
    }
}
