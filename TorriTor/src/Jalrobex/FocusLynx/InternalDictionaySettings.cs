using System.Collections.Generic;
using CrossCOM.Utilities;

namespace Jalrobex.FocusLynx
{
    /// <summary>
    /// Key/value settings kept in memory only, for a hub built without a settings provider. The
    /// lookups follow InstancedSettings: one value per key, null or the given fallback when the
    /// key is absent.
    /// </summary>
    internal class InternalDictionaySettings : ISettingsProvider
    {
        private readonly Dictionary<string, string> settingsData = new Dictionary<string, string>();

        public void Clear()
        {
            settingsData.Clear();
        }

        public void SetSetting(string key, string value)
        {
            settingsData[key] = value;
        }

        public string GetSetting(string key)
        {
            return GetSetting(key, null);
        }

        public string GetSetting(string key, string value)
        {
            return settingsData.TryGetValue(key, out var data) ? data : value;
        }
    }
}
