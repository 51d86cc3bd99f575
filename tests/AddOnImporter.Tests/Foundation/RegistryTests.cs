/*
 * Tests the registry helpers in a fresh, randomly named key under the current user's 64-bit view;
 * Dispose deletes the parent key so no test data is left behind. The tests cover typed set and get
 * pairs and defaults for missing values. They also cover key creation on write only when asked,
 * reading a value from the first of several locations that holds it, and reading DWORD and QWORD
 * values that were stored in another format.
 */
using System;
using System.Linq;
using GalvoMex;
using Microsoft.Win32;
using Xunit;

namespace AddOnImporter.Tests.Foundation
{
    public class RegistryTests : IDisposable
    {
        private readonly RegistryLocation _Location = new RegistryLocation(RegistryHive.CurrentUser, RegistryView.Registry64, @"Software\ELROVAN\FoundationTests\" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Deletes the shared parent rather than the random key, which also removes any keys left
        /// by other tests.
        /// </summary>
        public void Dispose() { RegistryOperations.DeleteKey(_Location.Parent); }

        [Fact]
        public void ValuesOfEveryKindReadBackWhatWasSet()
        {
            Assert.True(RegistryOperations.SetString(_Location, "DBServer", "db.local"));
            Assert.True(RegistryOperations.SetDWord(_Location, "Port", 3306));
            // long.MaxValue checks that the QWORD path keeps all 64 bits.
            Assert.True(RegistryOperations.SetQWord(_Location, "Big", long.MaxValue));
            Assert.True(RegistryOperations.SetBinary(_Location, "DBPasswordEx", new byte[] { 1, 2, 3 }));
            Assert.True(RegistryOperations.SetMultiString(_Location, "Hosts", new[] { "a", "b" }));
            Assert.True(RegistryOperations.SetBooleanAsDWord(_Location, "Enabled", true));

            Assert.Equal("db.local", RegistryOperations.GetString(_Location, "DBServer"));
            Assert.Equal(3306, RegistryOperations.GetDWord(_Location, "Port", 0));
            Assert.Equal(long.MaxValue, RegistryOperations.GetQWord(_Location, "Big", 0));
            Assert.Equal(new byte[] { 1, 2, 3 }, RegistryOperations.GetBinary(_Location, "DBPasswordEx"));
            Assert.Equal(new[] { "a", "b" }, RegistryOperations.GetMultiString(_Location, "Hosts", null));
            Assert.True(RegistryOperations.GetBooleanFromDWord(_Location, "Enabled", false));
            Assert.Equal(RegistryValueKind.DWord, RegistryOperations.GetValueKind(_Location, "Port"));
            // Value names come back in no fixed order, so they are sorted before comparing.
            Assert.Equal(new[] { "Big", "DBPasswordEx", "DBServer", "Enabled", "Hosts", "Port" }, RegistryOperations.GetValueNames(_Location).OrderBy(n => n));
        }

        [Fact]
        public void MissingValuesAndKeysGiveDefaultsAndFailures()
        {
            // A missing value gives null for strings and the caller's default for DWORDs; the key
            // itself does not exist yet at this point.
            Assert.Null(RegistryOperations.GetString(_Location, "None"));
            Assert.Equal(-1, RegistryOperations.GetDWord(_Location, "None", -1));
            Assert.False(RegistryOperations.KeyExists(_Location));
            // With createKey false, a write to a missing key fails instead of creating the key.
            Assert.False(RegistryOperations.SetBinary(_Location, "DBPasswordEx", new byte[] { 1 }, createKey: false));
            Assert.True(RegistryOperations.SetBinary(_Location, "DBPasswordEx", new byte[] { 1 }, createKey: true));
            Assert.True(RegistryOperations.KeyExists(_Location));
            Assert.True(RegistryOperations.DeleteKey(_Location));
            // After DeleteKey, ValueExists gives false for the missing key instead of throwing.
            Assert.False(RegistryOperations.ValueExists(_Location, "DBPasswordEx"));
        }

        [Fact]
        public void ListOfLocationsReadsTheFirstLocationHoldingTheValue()
        {
            // Child builds a subkey of the test key; it is listed second so the test key is
            // searched first.
            var second = _Location.Child("Machine");
            RegistryOperations.SetString(second, "LogFolder", "/var/log/am");
            RegistryOperations.SetString(second, "LogFileName", "machine.log");
            RegistryOperations.SetString(_Location, "LogFileName", "user.log");

            var locations = new[] { _Location, second };
            // LogFileName is in both keys and the first location in the array wins; LogFolder is
            // only in the second, so the search falls through to it; a value absent everywhere
            // gives the supplied default.
            Assert.Equal("user.log", RegistryOperations.GetString(locations, "LogFileName", null));
            Assert.Equal("/var/log/am", RegistryOperations.GetString(locations, "LogFolder", null));
            Assert.Equal("none", RegistryOperations.GetString(locations, "Other", "none"));
            // Hives are parsed from the short form such as HKLM; an unknown name gives false.
            Assert.True(RegistryOperations.TryParseHive("HKLM", out RegistryHive hive) && hive == RegistryHive.LocalMachine);
            Assert.False(RegistryOperations.TryParseHive("HKXX", out hive));
        }

        [Fact]
        public void RenamingAKeyOntoItselfKeepsItsValues()
        {
            RegistryOperations.SetString(_Location, "DBServer", "db.local");

            // Renaming a key onto its own path reports false, and its values stay in place.
            Assert.False(RegistryOperations.RenameRegistrykey(_Location.Hive, _Location.View, _Location.Key, _Location.Hive, _Location.View, _Location.Key));
            Assert.Equal("db.local", RegistryOperations.GetString(_Location, "DBServer"));
        }

        [Fact]
        public void DWordAndQWordAreReadFromTheOtherStoredFormats()
        {
            // Port is stored as a string and Size as a DWORD; the typed getters convert them, so
            // the text 3306 parses to 3306 and the 32-bit 42 widens to a 64-bit 42.
            RegistryOperations.SetString(_Location, "Port", "3306");
            RegistryOperations.SetDWord(_Location, "Size", 42);

            Assert.Equal(3306, RegistryOperations.GetDWord(_Location, "Port", 0));
            Assert.Equal(42L, RegistryOperations.GetQWord(_Location, "Size", 0));
        }
    }
}
