/*
 * Tracks the numbered hub instances: KeysCache is the list of instance numbers saved to
 * HubInstanceData.xml, and Hubs is the live keyed collection of HubRev3 built from it, each with
 * its own InstancedSettings. The constructor creates both static collections, so it has to run
 * before the static members are used. It loads the numbers, makes sure instance 0 is present, then
 * builds the hubs in ascending order. Alpaca device IDs map two per hub, even to Focuser1 and odd
 * to Focuser2, and adding or removing an instance rewrites the saved number list.
 */
using System;
using System.Linq;
using CrossCOM.Utilities;
using Jalrobex.Cross.Utilities;
using TorriTor;

namespace Jalrobex.FocusLynx{
    public class HubStorage{
        private const string DataFolder = "/Radian/FocuserData/";

        internal const string instanceDataFileName = "HubInstanceData.xml";

        private static readonly string dataPath =
            SettingsPaths.ApplicationDataPath + DataFolder;

        /// <summary>
        /// Persisted counterpart of Hubs; every change to the set of instances updates this list
        /// and then saves it.
        /// </summary>
        private static System.Collections.Generic.List<int> KeysCache;

        public static int Count => Hubs.Count;

        public static KeyedList<int, HubRev3> Hubs { get; private set; }

        public HubStorage(ILoggingProvider provider = null){
            Hubs = new KeyedList<int, HubRev3>();

            try
            {
                KeysCache = FileSerializer.DeSerializeObjectFromFile<System.Collections.Generic.List<int>>(dataPath + instanceDataFileName);
                // A file that deserializes to null counts as an empty list.
                if ( KeysCache == null )
                    KeysCache = new System.Collections.Generic.List<int>();
            }
            catch ( Exception ex ){
                KeysCache = new System.Collections.Generic.List<int>();
                // A file that is there but cannot be read is kept as it is, with only instance 0
                // loaded, rather than overwritten below.
                if ( System.IO.File.Exists(dataPath + instanceDataFileName) ){
                    Logging.Logger.LogMessage(ex);
                    KeysCache.Add(0);
                }
            }


            // Instance 0 always exists. When it is added here the file is rewritten at once, so
            // the next start finds it.
            if ( KeysCache.Count == 0 || !KeysCache.Contains(0) ){
                KeysCache.Add(0);
                SaveInstances();
            }

            // Sorting makes the hubs get added in ascending instance order, whatever order the
            // file holds.
            KeysCache.Sort();
            foreach ( var instanceNumber in KeysCache )
                try{
#pragma warning disable 618
                    HubStorage.Hubs.Add(new System.Collections.Generic.KeyValuePair<int, HubRev3>(instanceNumber,
                        new HubRev3(instanceNumber, new InstancedSettings(instanceNumber), provider)));
                }
#pragma warning restore 618
                catch ( Exception ex ){
                    // A hub that fails to build is left out of Hubs, but its number stays in
                    // KeysCache, so this save keeps it on disk for the next start.
                    SaveInstances();
                    Logging.Logger.LogMessage("Failed to load driver: " + instanceNumber,LogEventLevel.Critical);
                    Logging.Logger.LogMessage(ex);
                }
        }

        public static Focuser GetFocuserOrDefault( int AlpacaID )
        {
            try
            {
                // The hub number is the ID halved and rounded down: ID 4 gives Focuser1 of hub 2,
                // and ID 5 gives Focuser2 of hub 2. Any exception is logged and rethrown.
                if(AlpacaID % 2 == 0)
                    return Hubs.GetValueOrDefault(Convert.ToInt16(Math.Floor((double)AlpacaID / 2))).Focuser1;
                else
                    return Hubs.GetValueOrDefault(Convert.ToInt16(Math.Floor((double)AlpacaID / 2))).Focuser2;
            }
            catch ( Exception ex )
            {
                Logging.Logger.LogMessage( ex );
                throw;
            }
        }

        /// <summary>
        /// Same ID mapping as GetFocuserOrDefault, but the lookup goes through GetValue instead of
        /// GetValueOrDefault.
        /// </summary>
        public static Focuser GetFocuser(int AlpacaID)
        {
            try
            {
                if (AlpacaID % 2 == 0)
                    return Hubs.GetValue(Convert.ToInt16(Math.Floor((double)AlpacaID / 2))).Focuser1;
                else
                    return Hubs.GetValue(Convert.ToInt16(Math.Floor((double)AlpacaID / 2))).Focuser2;
            }
            catch ( Exception ex )
            {
                Logging.Logger.LogMessage( ex );
                throw;
            }   
        }

        internal static void SaveInstances(){
            if ( FileHandler.IsDuringRegister == false )
                FileSerializer.SerializeObject(HubStorage.KeysCache, dataPath + instanceDataFileName);
        }

        public static void RemoveInstance(int hubID){
            // An unknown ID is ignored, so nothing is saved.
            if ( Hubs.ContainsKey(hubID) == false ) return;
            var hub = Hubs.GetValueOrDefault(hubID);
            // The hub's settings are cleared before it leaves the collection, while it can still
            // be reached.
            hub.ClearSettings();
            Hubs.RemoveValue(hubID);
            KeysCache.Remove(hubID);
            SaveInstances();
        }

        public static int AddNewInstance()
        {
            var keys = Hubs.GetKeys();
            var newHubID = 0;
            // Takes the lowest free number: with keys {0, 1, 3} the new hub gets 2.
            while (keys.Contains(newHubID))
                newHubID++;

            // Added hubs get no logging provider, unlike those built in the constructor.
            var newHub = new HubRev3(newHubID, new InstancedSettings(newHubID), null);

            if (Hubs.GetKeys().Contains(newHubID))
                throw new FormatException("Creating new instance failed. Instance already exists.");

            Hubs.Add(new System.Collections.Generic.KeyValuePair<int, HubRev3>(newHubID, newHub));
            // The list is rebuilt from the live hubs, so afterwards it holds only instances that
            // are actually loaded.
            KeysCache = Hubs.GetKeys();
            SaveInstances();
            return newHubID;
        }
    }
}
