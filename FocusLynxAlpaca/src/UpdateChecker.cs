/*
 * Fetches an XML version list from a web server and compares the entry for this product with the
 * running version. The check starts on a background task as soon as the object is constructed, and
 * `NewVersionDetected` fires from that task when a newer version exists. `RefreshVersionInfo`
 * repeats the lookup on the caller's thread and throws if it fails. `LatestVersion`, `Url` and
 * `SearchComplete` change only after a successful lookup.
 */
using Serilog;

using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace FocusLynx.Alpaca
{
    public class UpdateChecker
    {
        public UpdateChecker(Version CurrentVersion, string ProductName)
        {
            try
            {
                Log.Information("Checking for updates");
                // The fields must be set before the task starts, because the lookup reads
                // `ProductName`. A handler attached after construction sees the event only if it
                // is attached before the background check finishes.
                this.CurrentVersion = CurrentVersion;
                this.ProductName = ProductName;
                new Task(() => CheckForNewerVersion()).Start();
            }
            catch (Exception ex)
            {
                Log.Error("{Text:l}", ex.Message);
            }
        }

        public event EventHandler NewVersionDetected;

        public bool SearchComplete { get; private set; } = false;
        private string ProductName { get; } = string.Empty;

        public string Url { get; private set; } = string.Empty;
        private Version CurrentVersion { get; } = new Version();
        public Version LatestVersion { get; set; } = new Version();
        public bool NewVersionAvailable { get; private set; } = false;

        public void RefreshVersionInfo()
        {
            if (!TryToGetLatestVersionFromServer())
                throw new ApplicationException("Unable to read the latest version from the website. You may want to check for updates manually.");
        }

        private void CheckForNewerVersion()
        {
            // could do this quicker with simple String compare, but that might not work for versions 1.0.0 vs 0.99.9 vs 0.100.0
            // so parse into version strings and compare them
            if (TryToGetLatestVersionFromServer())
            {
                // `Version` compares component by component as numbers. For example, current 1.2.0
                // against latest 1.10.0 compares 2 with 10, so a newer version is reported.
                if (CurrentVersion.CompareTo(LatestVersion) < 0)
                {
                    NewVersionAvailable = true;
                    Log.Information("A newer version " + LatestVersion.ToString() + " of this software is available.");

                    if (NewVersionDetected != null)
                        NewVersionDetected(this, new EventArgs());
                }
                else
                {
                    Log.Information("The current version of this software is the most recent.");
                    NewVersionAvailable = false;
                }
            }
            else
            {
                Log.Information("Unable to read the latest version from the Fabrikam website. You may want to check for updates on the website.");
            }
        }

        private bool TryToGetLatestVersionFromServer()
        {
            try
            {
                string versionsUrl = "http://www.fabrikam.example/astronomy/software/download/ascom/CurrentAppVersion.xml";

                XDocument xDoc = XDocument.Load(versionsUrl);
                // The query reads `versionGetter` then the element named by `ProductName`, and the
                // child named `version` in it. `Single` throws when there is no such element or
                // more than one. A missing product, a bad version string or a network error all
                // end in the `catch` and return false.
                XElement version = xDoc.Descendants("versionGetter").Descendants(ProductName)
                    .Elements().Single(_ => _.Name == "version");

                XElement url = xDoc.Descendants("versionGetter").Descendants(ProductName)
                    .Elements().Single(_ => _.Name == "url");



                LatestVersion = new Version(version.Value);
                Url = url.Value;

                SearchComplete = true;

                return true;
            }
            catch (Exception ex)
            {
                Log.Debug("{Text:l}", ex.Message);
            }
            return false;
        }
    }
}
