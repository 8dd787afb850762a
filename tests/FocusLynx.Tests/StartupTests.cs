/*
 * Covers command-line handling through the server settings file. One test confirms the running
 * shared program has saved its port with remote access off. The other saves custom settings, runs
 * Main with --reset, and expects defaults restored and the file deleted, then puts back any
 * settings that existed before.
 */
using System.IO;
using FocusLynx.Alpaca;
using Jalrobex.Cross.Utilities;
using Xunit;

namespace FocusLynx.Tests
{
    /// <summary>
    /// What the program does with its command line before it serves.
    /// </summary>
    public class StartupTests
    {
        private static string SettingsFile => Path.Combine(SettingsPaths.ApplicationDataPath, "Radian/FocuserData/ServerSettings.xml");

        [Fact]
        public void UrlsArgumentSavesThePortAndTheRemoteAccessChoice()
        {
            var host = ProgramHost.Shared;

            var saved = FileSerializer.DeSerializeObjectFromFile<Settings>(SettingsFile);
            Assert.Equal(host.Port, saved.Port);
            Assert.False(saved.AllowRemoteAccess);
        }

        [Fact]
        public void ResetArgumentRestoresTheDefaultsAndExits()
        {
            // Existing settings are kept only when a file exists, so they can be written back
            // after the reset deletes it.
            var kept = File.Exists(SettingsFile) ? ServerSettings.Default : null;
            ServerSettings.Default = new Settings { Port = 5999, Location = "Backyard" };
            ServerSettings.Save();

            Program.Main(new[] { "--reset" });

            // Reset restores port 4147 and the default location name.
            Assert.Equal(4147, ServerSettings.Default.Port);
            Assert.Equal("Radian Server", ServerSettings.Default.Location);
            Assert.False(File.Exists(SettingsFile));
            if (kept != null)
            {
                ServerSettings.Default = kept;
                ServerSettings.Save();
            }
        }
    }
}
