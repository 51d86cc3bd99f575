using System.Diagnostics;
using Microsoft.Win32;
using System;
using System.Runtime.Versioning;

namespace GalvoMex
{
    /// <summary>
    ///     Represents a Registry Key
    /// </summary>
    [DebuggerDisplay("{GetPath()}")]
    public class RegistryLocation : IEquatable<RegistryLocation>
    {
        /// <summary>
        ///     Gets the fully qualified path of the registry key
        /// </summary>
        public string FullPath
        {
            get { return RegistryOperations.ConstructFullRegKey(Hive, Key); }
        }

        /// <summary>
        ///     Gets a unique identifier for this registry key
        /// </summary>
        public string UniqueID
        {
            get { return ConstructUniqueID(this); }
        }

        public bool IsValid
        {
            get
            {
                if (string.IsNullOrEmpty(Key) || (Hive == 0))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        ///     Gets the root Hive containing the registry key
        /// </summary>
        public RegistryHive Hive { get; private set; }

        /// <summary>
        ///     Gets the view of the Registry to use
        /// </summary>
        public RegistryView View { get; private set; }


        /// <summary>
        ///     Gets the path to the key without the hive
        /// </summary>
        public string Key { get; private set; }

        /// <summary>
        ///     Gets the name of the final subkey in the key path
        /// </summary>
        public string KeyName
        {
            get
            {
                var pos = Key.LastIndexOf('\\');
                if (pos <= -1)
                {
                    return Key;
                }

                return Key.Substring(pos + 1);
            }
        }

        private string GetParentKey()
        {
            var pos = Key.LastIndexOf('\\');
            if (pos <= -1)
            {
                return string.Empty;
            }

            return Key.Substring(0, pos);
        }

        /// <summary>
        ///     Gets the parent registry location.
        ///     null will be returned if this registry location is at the top level
        /// </summary>
        public RegistryLocation Parent
        {
            get
            {
                RegistryLocation result = null;

                var parentKey = GetParentKey();
                if (!string.IsNullOrEmpty(parentKey))
                {
                    result = new RegistryLocation(Hive, View, parentKey);
                }

                return result;
            }
        }

        /// <summary>
        ///     Get a child registry location below the current key path
        /// </summary>
        public RegistryLocation Child(params string[] subKeys)
        {
            return new RegistryLocation(this, RegistryOperations.CombineKey(Key, subKeys));
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="RegistryLocation" /> class
        /// </summary>
        /// <param name="fullpath">
        ///     The path to the registry location. eg (HKEY_CURRENT_USER\Software)
        /// </param>
        public RegistryLocation(string fullpath) : this(fullpath, RegistryView.Default)
        {
        }

        public RegistryLocation(string fullpath, RegistryView view)
        {
            RegistryHive hive;
            string key;

            if (RegistryOperations.SplitFullRegKey(fullpath, out hive, out key))
            {
                Hive = hive;
                Key = key;
            }
            else
            {
                Hive = 0;
                Key = string.Empty;
            }

            View = view;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="RegistryLocation" /> class
        /// </summary>
        /// <param name="hive">
        ///     The registry hive containing the the path to the key
        /// </param>
        /// <param name="keypath">
        ///     The the path to the key
        /// </param>
        public RegistryLocation(RegistryHive hive, string keypath) : this(hive, RegistryView.Default, keypath)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="RegistryLocation" /> class
        /// </summary>
        /// <param name="hive">
        ///     The registry hive containing the the path to the key
        /// </param>
        /// <param name="view">
        ///     The view on the registry
        /// </param>
        /// <param name="key">
        ///     The the path to the key
        /// </param>
        public RegistryLocation(RegistryHive hive, RegistryView view, string key)
        {
            Hive = hive;
            View = view;
            Key = (key ?? string.Empty).Trim('\\');
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="RegistryLocation" /> class
        /// </summary>
        /// <param name="registryLocation">The containing registry location</param>
        /// <param name="key">
        ///     The the path to the key
        /// </param>
        public RegistryLocation(RegistryLocation registryLocation, string key)
            : this(registryLocation.Hive, registryLocation.View, key)
        {
        }

        public static string ConstructUniqueID(RegistryLocation item)
        {
            return RegistryOperations.ConstructUniqueID(item.Hive, item.View, item.Key);
        }

        public bool Equals(RegistryLocation other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return string.Equals(ConstructUniqueID(this), ConstructUniqueID(other));
        }

        public override int GetHashCode()
        {
            return ConstructUniqueID(this).GetHashCode();
        }

        public static bool operator ==(RegistryLocation left, RegistryLocation right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(RegistryLocation left, RegistryLocation right)
        {
            return !Equals(left, right);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((RegistryLocation) obj);
        }

        private string GetPath()
        {
            return $"{View}, {Hive}, {Key}";
        }
    }
}
