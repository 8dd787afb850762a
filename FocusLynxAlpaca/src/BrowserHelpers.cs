/*
 * Opens a URL with the operating system's default handler by starting it through the shell.
 */
using System.Diagnostics;

namespace FocusLynx.Alpaca {
    internal static class BrowserHelpers {
        internal static void Start(string url) {
            var ps = new ProcessStartInfo(url)
            {
                UseShellExecute = true
            };
            Process.Start(ps);
        }
    }
}
