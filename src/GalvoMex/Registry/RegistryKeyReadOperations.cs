using System;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace GalvoMex.Registry
{
    /// <summary>
    /// Opens a registry key (through <see cref="RegistryKey"/>, so it also works on the Mono registry) and provides read operations on it.
    /// </summary>
    internal class RegistryKeyReadOperations : IRegistryKeyReadOperations
    {
        private RegistryKey _Key;

        /// <summary>
        /// Opens the key at <paramref name="location"/> for reading.
        /// </summary>
        public RegistryKeyReadOperations(RegistryLocation location) : this(location, false, false, false)
        {
        }

        /// <summary>
        /// Opens (or creates) the key at <paramref name="location"/>.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="writable">If set to <c>true</c> the key is opened for writing.</param>
        /// <param name="createIfNotExists">If set to <c>true</c> a new key will be created if not existing.</param>
        /// <param name="createVolatile">If set to <c>true</c> a new key will be created in volatile mode.</param>
        protected RegistryKeyReadOperations(RegistryLocation location, bool writable, bool createIfNotExists, bool createVolatile)
        {
            if (location == null)
                throw new ArgumentNullException(nameof(location));

            RegistryLocation = location;
            try
            {
                using (var hiveKey = RegistryKey.OpenBaseKey(location.Hive, location.View))
                {
                    _Key = createIfNotExists
                        ? hiveKey.CreateSubKey(location.Key, RegistryKeyPermissionCheck.ReadWriteSubTree, createVolatile ? RegistryOptions.Volatile : RegistryOptions.None)
                        : hiveKey.OpenSubKey(location.Key, writable);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Failed to open registry key {0}", location.UniqueID);
                _Key = null;
            }
        }

        public RegistryLocation RegistryLocation { get; private set; }

        public bool IsValid
        {
            get { return _Key != null; }
        }

        /// <summary>
        /// The native handle of the opened key (null if the key could not be opened).
        /// </summary>
        protected SafeRegistryHandle KeyHandle
        {
            get { return _Key == null ? null : _Key.Handle; }
        }

        public RegKeyInfo GetKeyInfo()
        {
            return IsValid ? new RegKeyInfo(_Key.SubKeyCount, _Key.ValueCount) : null;
        }

        public string[] GetSubKeyNames()
        {
            return IsValid ? _Key.GetSubKeyNames() : new string[0];
        }

        public void Dispose()
        {
            if (_Key != null)
            {
                _Key.Dispose();
                _Key = null;
            }
        }
    }
}
