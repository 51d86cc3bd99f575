using System;
using System.Linq;
using Microsoft.Win32;

namespace GalvoMex
{
    public static partial class RegistryOperations
    {
        /// <summary>
        /// Closes the registry key (if any) and sets the reference to null.
        /// </summary>
        public static void CloseRegistryKey(ref RegistryKey registryKey)
        {
            if (registryKey != null)
            {
                registryKey.Dispose();
                registryKey = null;
            }
        }

        /// <summary>
        /// Parses a hive name: full ("HKEY_LOCAL_MACHINE"), abbreviated ("HKLM") or the <see cref="RegistryHive"/> name ("LocalMachine"), ignoring case.
        /// </summary>
        public static bool TryParseHive(string hiveName, out RegistryHive hive)
        {
            hive = default(RegistryHive);
            if (string.IsNullOrWhiteSpace(hiveName))
                return false;

            switch (hiveName.Trim().ToUpperInvariant())
            {
                case "HKEY_CLASSES_ROOT":
                case "HKCR":
                    hive = RegistryHive.ClassesRoot;
                    return true;
                case "HKEY_CURRENT_USER":
                case "HKCU":
                    hive = RegistryHive.CurrentUser;
                    return true;
                case "HKEY_LOCAL_MACHINE":
                case "HKLM":
                    hive = RegistryHive.LocalMachine;
                    return true;
                case "HKEY_USERS":
                case "HKU":
                    hive = RegistryHive.Users;
                    return true;
                case "HKEY_CURRENT_CONFIG":
                case "HKCC":
                    hive = RegistryHive.CurrentConfig;
                    return true;
                case "HKEY_PERFORMANCE_DATA":
                    hive = RegistryHive.PerformanceData;
                    return true;
            }

            return Enum.GetNames(typeof(RegistryHive)).Contains(hiveName.Trim(), StringComparer.OrdinalIgnoreCase)
                && Enum.TryParse(hiveName.Trim(), true, out hive);
        }

        /// <summary>
        /// Copies all values (with their kinds, environment variables not expanded) of the source key to the target key.
        /// </summary>
        public static bool CopyValues(RegistryKey sourceKey, RegistryKey targetKey)
        {
            if (sourceKey == null)
                throw new ArgumentNullException(nameof(sourceKey));

            if (targetKey == null)
                throw new ArgumentNullException(nameof(targetKey));

            try
            {
                foreach (var valueName in sourceKey.GetValueNames())
                {
                    targetKey.SetValue(
                        valueName,
                        sourceKey.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames),
                        sourceKey.GetValueKind(valueName));
                }
                return true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Failed to copy the values of '{0}' to '{1}'", sourceKey.Name, targetKey.Name);
                return false;
            }
        }

        /// <summary>
        /// Gets a string value; null if the value does not exist.
        /// </summary>
        public static string GetString(RegistryLocation registryLocation, string valueName)
        {
            return GetString(registryLocation, valueName, null);
        }

        /// <summary>
        /// Gets a string value; null if the value does not exist.
        /// </summary>
        public static string GetString(RegistryHive hive, string key, string valueName)
        {
            return GetString(hive, key, valueName, null);
        }

        /// <summary>
        /// Gets a string value from the given view; null if the value does not exist.
        /// </summary>
        public static string GetString(RegistryHive hive, RegistryView view, string key, string valueName)
        {
            return GetString(hive, view, key, valueName, null);
        }

        /// <summary>
        /// Gets a DWORD value from the given view; 0 if the value does not exist.
        /// </summary>
        public static int GetDWord(RegistryHive hive, RegistryView view, string key, string valueName)
        {
            return GetDWord(hive, view, key, valueName, 0);
        }

        /// <summary>
        /// Gets a binary value; null if the value does not exist.
        /// </summary>
        public static byte[] GetBinary(RegistryLocation registryLocation, string valueName)
        {
            return GetBinary(registryLocation, valueName, null);
        }

        /// <summary>
        /// Writes a binary value. With <paramref name="createKey"/> false the key must already exist, otherwise a FailedResult is returned.
        /// </summary>
        public static Result SetBinary(RegistryLocation registryLocation, string valueName, byte[] value, bool createKey, bool createVolatile = false)
        {
            if (createKey)
                return SetBinary(registryLocation, valueName, value, createVolatile);

            Result result;
            RegistryKey regKey = null;
            try
            {
                result = OpenRegKey(registryLocation.Hive, registryLocation.View, registryLocation.Key, false, true, out regKey);
                if (result)
                {
                    regKey.SetValue(valueName, value, RegistryValueKind.Binary);
                    result = Result.OKResult;
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex, "Failed to write value. Key: '{0}' Value: '{1}'", registryLocation.UniqueID, valueName);
                ExceptionHandler.HandleException(ex, "Failed to write value. Key: '{0}' Value: '{1}'", registryLocation.UniqueID, valueName);
            }
            finally
            {
                CloseRegistryKey(ref regKey);
            }
            return result;
        }
    }
}
