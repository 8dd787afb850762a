/*
 * Keeps one process-wide `Settings` instance in `Default`. It is loaded from an XML file under the
 * application data path when the class is first used. `Save` writes `Default` back to that file.
 * `Reset` replaces `Default` with new settings and removes the file, so the next load starts from
 * defaults.
 */
using Jalrobex.Cross.Utilities;
using Serilog;
using System;
using System.IO;

namespace FocusLynx.Alpaca
{
    public static class ServerSettings
    {
        static private string dataPath = SettingsPaths.ApplicationDataPath + "/Radian/FocuserData/";

        static private readonly string settingsFileName = "ServerSettings.xml";

        static ServerSettings()
        {
            try
            {
                // Any failure here, such as a missing or unreadable file, falls through to a fresh
                // `Settings`, so `Default` is never left null after initialisation.
                Default = FileSerializer.DeSerializeObjectFromFile<Settings>(dataPath + settingsFileName);
            }
            catch
            {
                Log.Information("No existing settings found, loading defaults.");
                Default = new Settings();
            }
        }

        static public Settings Default { get; set; }

        static public void Save()
        {
            try
            {
                // If `Default` has been set to null, a new `Settings` is written instead. Errors
                // are logged and then rethrown to the caller.
                FileSerializer.SerializeObject<Settings>(Default ?? new Settings(), dataPath + settingsFileName);
            }
            catch (Exception ex)
            {
                Log.Error("{Text:l}", ex.Message);
                throw;
            }
        }

        static public void Reset()
        {
            Default = new Settings();
            try
            {
                FileSerializer.SerializeObject<Settings>(new Settings(), dataPath + settingsFileName);
                return;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // This `finally` runs whether or not the write above succeeded, so the settings
                // file is deleted either way. Delete errors are only logged.
                try
                {
                    File.Delete(dataPath + settingsFileName);
                }
                catch (Exception ex)
                {
                    Log.Error("{Text:l}", ex.Message);
                }
            }
        }
    }
}
