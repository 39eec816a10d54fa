/*
 * Tests three key-value mechanisms. SettingsSystem stores typed settings in a JSON file, and
 * ParameterSystem keeps typed values that raise change events. SignalsManager with SignalConnector
 * passes signal changes to a connector's incoming actions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using WorldBuilder.Parameter;
using WorldBuilder.Settings;
using WorldBuilder.Signals;
using Xunit;

namespace WorldBuilder.Tests
{
    public class SettingsAndSignalsTests : EngineTest
    {
        [Fact]
        public void SettingsFileIsWrittenAndLoadedBackTyped()
        {
            string path = Path.Combine(m_TempFolder, "settings.json");
            var settings = new SettingsSystem();
            // Load is called on a path with no file yet. The writes below reach the file with no
            // separate save call, as the check of the file text shows.
            settings.Load(path);
            settings.WriteString("Name", "Hall");
            settings.WriteBool("Importer_USE_EXPERIMENTAL", true);
            settings.WriteInt("Count", 3);
            settings.WriteFloat("Scale", 1.5f);
            Assert.Contains("\"settingType\": 2", File.ReadAllText(path));

            var loaded = new SettingsSystem();
            loaded.Load(path);
            Assert.Equal("Hall", loaded.ReadString("Name"));
            Assert.True(loaded.ReadBool("Importer_USE_EXPERIMENTAL"));
            Assert.Equal(3, loaded.ReadInt("Count"));
            Assert.Equal(1.5f, loaded.ReadFloat("Scale"));
            // A missing key returns the default that is passed in.
            Assert.Equal(7, loaded.ReadInt("Missing", 7));

            // A setting of a type this version doesn't know is taken as what its value reads as; the file keeps the rest.
            File.WriteAllText(path, "{\"settings\":[{\"key\":\"Zoom\",\"value\":\"2\",\"settingType\":9},{\"key\":\"Name\",\"value\":\"Yard\",\"settingType\":1}]}");
            // A first load of the hand-edited file, then a fresh system loads what that first load
            // leaves behind, to check that the rest survives.
            new SettingsSystem().Load(path);
            var reloaded = new SettingsSystem();
            reloaded.Load(path);
            Assert.Equal((2, "Yard"), (reloaded.ReadInt("Zoom"), reloaded.ReadString("Name")));
        }

        [Fact]
        public void ParameterChangesRaiseEventsAndKeepTheFirstType()
        {
            var parameters = new ParameterSystem();
            var received = new List<int>();
            parameters.GetEventHandle<int>("Level").OnValueChanged += received.Add;
            parameters.WriteInt("Level", 2);
            // Writing the same value again still raises the event, so received gets 2 twice.
            parameters.WriteInt("Level", 2);
            // The parameter keeps the int type of its first write; the string write is dropped and
            // raises no event.
            parameters.WriteString("Level", "ignored");
            Assert.Equal(new[] { 2, 2 }, received);
            Assert.Equal(2, parameters.ReadInt("Level"));
            // A handle of a type other than the parameter's is null, and ReadBool returns the
            // default.
            Assert.Null(parameters.GetEventHandle<bool>("Level"));
            Assert.False(parameters.ReadBool("Level", false));
        }

        [Fact]
        public void SignalFiredThroughManagerReachesConnectorIncomingAction()
        {
            var manager = new GameObject("Signals").AddComponent<SignalsManager>();
            var signal = new BoolSignal("Door", false);
            manager.SetSignals(new List<SignalBase> { signal });

            var connector = new SignalConnector(SignalTypes.Boolean);
            connector.AddIncoming(signal.Id);
            connector.Setup();
            var received = new List<bool>();
            connector.IncomingBoolActions += (oldValue, newValue) => received.Add(newValue);

            ((BoolSignal)manager.GetValueByGuid(signal.Id)).ChangeValue(true);
            signal.ChangeValue(true);
            signal.ChangeValue(false);
            // Of the three changes, the repeated true adds no event, so received holds true and
            // then false.
            Assert.Equal(new[] { true, false }, received);
        }
    }
}
