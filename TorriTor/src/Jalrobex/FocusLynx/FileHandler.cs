/*
 * Keeps one small key/value store per numbered instance, held in a list of SettingsPair and
 * written to "Instance-<id>.xml" under the application data folder. InstancedSettings reads its
 * file once in its constructor, serves lookups from memory, and rewrites the whole file after
 * every SetSetting. Saving is skipped while the static FileHandler.IsDuringRegister flag is true;
 * HubStorage checks the same flag before writing its own file.
 */
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using CrossCOM.Utilities;
using Jalrobex.Cross.Utilities;

namespace Jalrobex.FocusLynx
{
    public static class FileHandler{
        /// <summary>
        /// While true, neither InstancedSettings.Save nor HubStorage.SaveInstances writes anything
        /// to disk; in-memory changes still happen.
        /// </summary>
        public static bool IsDuringRegister { get; set; }

        public static void GrantAccess(string filename)
        {
        }
    }

    public class SettingsPair{
        public SettingsPair()
        {

        }

        public SettingsPair(string key, string data)
        {
            Key = key;
            Value = data;
        }

        public string Key { get; set; }
        public string Value { get; set; }
    }

    internal class InstancedSettings : ISettingsProvider{
        /// <summary>
        /// The path ends in a slash, so Load and Save can append the file name by plain
        /// concatenation; Clear builds the same path with Path.Combine.
        /// </summary>
        private readonly string dataPath =
            SettingsPaths.ApplicationDataPath + "/Radian/FocuserData/Focusers/";

        private readonly int instanceId;

        internal InstancedSettings(int instanceID){
            instanceId = instanceID;
            // Loading in the constructor means lookups work straight away, with no separate
            // initialisation call.
            Load();
        }

        private string InstanceDataFileName => "Instance-" + instanceId + ".xml";

        private System.Collections.Generic.List<SettingsPair> SettingsData { get; set; } = new System.Collections.Generic.List<SettingsPair>();

        private void Load(){
            // Any failure, including the missing file of a new instance, is swallowed and leaves
            // SettingsData as the empty list it started with.
            try
            {
                SettingsData = FileSerializer.DeSerializeObjectFromFile
                    <System.Collections.Generic.List<SettingsPair>>(dataPath + InstanceDataFileName);
            }
            catch
            {
                // ignored
            }
            
            
               
        }


        private void Save()
        {
            try{
                if ( FileHandler.IsDuringRegister == false )
                    FileSerializer.SerializeObject(SettingsData, dataPath + InstanceDataFileName);
            }
            catch{
                throw;
            }
        }

        public void Clear(){
            SettingsData.Clear();
            // File.Delete does nothing when the file is already absent, so clearing a never-saved
            // instance still succeeds.
            File.Delete(Path.Combine(dataPath, InstanceDataFileName));
        }

        public void SetSetting(string key, string value){
            // Removing every match before adding keeps at most one pair per key; an updated key
            // moves to the end of the list.
            if ( SettingsData.Any(o => o.Key == key) )
                SettingsData.RemoveAll(o => o.Key == key);

            SettingsData.Add(new SettingsPair(key, value));
            Save();
        }

        /// <summary>
        /// Returns null for an absent key, the same result as for a key stored with a null value.
        /// </summary>
        public string GetSetting(string key){
            if ( SettingsData.Any(o => o.Key == key) )
                return SettingsData.First(o => o.Key == key).Value;
            return null;
        }

        /// <summary>
        /// The second argument is the fallback for an absent key only; a key that is present
        /// returns its stored value even when that value is null.
        /// </summary>
        public string GetSetting(string key, string value){
            if ( SettingsData.Any(o => o.Key == key) )
                return SettingsData.First(o => o.Key == key).Value;
            return value;
        }
    }
}
