/*
 * Checks three storage layers. KeyedList allows several entries under one key, and its lookups
 * fall back or throw. InstancedSettings values written under a number can be read back by a fresh
 * instance with that number until Clear. The static HubStorage can be rebuilt from its file by
 * constructing it again, keeping hub numbers, port names and focuser identities.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CrossCOM.Utilities;
using Jalrobex.FocusLynx;
using Xunit;

namespace FocusLynx.Tests
{
    /// <summary>
    /// Where hubs and their settings are kept: KeyedList's lookups, the per-hub settings file and
    /// HubStorage across a reload. HubStorage builds hubs, so these run in the loopback-only
    /// namespace like the rest.
    /// </summary>
    public class SettingsStorageTests
    {
        [Fact]
        public void KeyedListLookups()
        {
            // An empty list throws even from GetValueOrDefault, because its default is the first
            // stored value and there is none yet.
            var list = new KeyedList<int, string>();
            Assert.Throws<KeyNotFoundException>(() => list.GetValueOrDefault(1));

            list.Add(new KeyValuePair<int, string>(3, "three"));
            list.Add(new KeyValuePair<int, string>(5, "five"));
            // A second value under key 5 is kept beside the first rather than replacing it.
            list.Add(new KeyValuePair<int, string>(5, "second five"));

            Assert.Equal("five", list.GetValue(5));
            Assert.Equal("five", list.GetValueOrDefault(5));
            // Key 9 is absent, so the first value added, "three", is returned.
            Assert.Equal("three", list.GetValueOrDefault(9));
            Assert.Throws<KeyNotFoundException>(() => list.GetValue(9));
            // Key 5 appears once here even though it holds two entries.
            Assert.Equal(new List<int> { 3, 5 }, list.GetKeys());

            // Only the first entry for 5 is removed, so "second five" is now its value.
            list.RemoveValue(5);
            Assert.Equal("second five", list.GetValue(5));
            Assert.False(list.ContainsKey(9));
            Assert.Throws<KeyNotFoundException>(() => list.RemoveValue(9));
        }

        [Fact]
        public void InstancedSettingsAreReadBackFromTheirFileUntilCleared()
        {
            // The number 41 selects which stored settings this object reads and writes; the second
            // write overwrites the first.
            var settings = new InstancedSettings(41);
            settings.SetSetting("COM Port Name", "/dev/ttyUSB0");
            settings.SetSetting("COM Port Name", "/dev/ttyUSB1");

            // A new object with the same number sees the last value, so SetSetting has already
            // saved it.
            var reloaded = new InstancedSettings(41);
            Assert.Equal("/dev/ttyUSB1", reloaded.GetSetting("COM Port Name"));
            Assert.Null(reloaded.GetSetting("IP Address"));
            Assert.Equal("192.168.1.100", reloaded.GetSetting("IP Address", "192.168.1.100"));

            // After Clear, a new instance finds nothing under the old name.
            reloaded.Clear();
            Assert.Null(new InstancedSettings(41).GetSetting("COM Port Name"));
        }

        [Fact]
        public void HubStorageKeepsHubsAndSettingsAcrossAReload()
        {
            // Constructing HubStorage reloads the static Hubs. Removing every hub but 0 makes the
            // numbering below start from a known state.
            new HubStorage();
            foreach (var key in HubStorage.Hubs.GetKeys())
            {
                if (key != 0) HubStorage.RemoveInstance(key);
            }

            // New hubs take the lowest free number: 1, then 2, and after 1 is removed, 1 again.
            Assert.Equal(1, HubStorage.AddNewInstance());
            Assert.Equal(2, HubStorage.AddNewInstance());
            HubStorage.RemoveInstance(1);
            Assert.Equal(1, HubStorage.AddNewInstance());
            HubStorage.Hubs.GetValue(2).COMPortName = "/dev/ttyFL2";
            // Focusers are numbered two per hub, so hub 2 owns focusers 4 and 5, as the assertions
            // below confirm.
            var uuid = HubStorage.GetFocuser(5).InstanceUUID;

            // Reloading replaces the in-memory hubs with what was saved to disk.
            new HubStorage();

            Assert.Equal(new List<int> { 0, 1, 2 }, HubStorage.Hubs.GetKeys());
            Assert.Equal("/dev/ttyFL2", HubStorage.Hubs.GetValue(2).COMPortName);
            Assert.Same(HubStorage.Hubs.GetValue(2).Focuser1, HubStorage.GetFocuser(4));
            Assert.Same(HubStorage.Hubs.GetValue(2).Focuser2, HubStorage.GetFocuser(5));
            Assert.Equal(uuid, HubStorage.GetFocuser(5).InstanceUUID);
            // Focuser 7 would belong to hub 3, which does not exist.
            Assert.Throws<KeyNotFoundException>(() => HubStorage.GetFocuser(7));
            Assert.True(File.Exists(Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".config/Radian/FocuserData/HubInstanceData.xml")));
            // The lenient lookup falls back to hub 0's second focuser instead of throwing.
            Assert.Same(HubStorage.Hubs.GetValue(0).Focuser2, HubStorage.GetFocuserOrDefault(7));
        }
    }
}
