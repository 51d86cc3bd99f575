using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using GalvoMex.ExtensionMethods;
using GalvoMex.Registry;
using GalvoMex.Diagnostics;
using System.Text;

namespace GalvoMex
{
    /// <summary>
    /// Provides helper methods for working with registry.
    /// </summary>
    /// <remarks>
    /// These methods eliminate the need for certain checks and the need for exception handling. In case of an unexpected exception all methods of the class relies on the
    /// higher level exception handler to handle it. (In case of applications it is the outermost exception handler of the application). The methods though, catch the
    /// most specific exceptions that they dealt with within their code. E.g. if the parameter supplied to the method is null, then they catch the <see cref="ArgumentNullException"/> and
    /// report it to the calling code.
    /// The goal of this is the method returns as much information about the error as possible by specifying the specific error condition through appropriate exceptions. It also simplifies
    /// the methods by removing certain checks that calling code would have to perform in absence of these methods.
    /// The methods also call <see cref="ExceptionHandler.HandleException(Exception)"/> for all the unexpected exceptions as well as generally log information about the
    /// problem as far it as possible.
    /// </remarks>
    public static partial class RegistryOperations
    {
        #region Key Operations

        /// <summary>
        /// Combines multiple keys using the registry path directory separator '\'.
        /// </summary>
        /// <param name="keys">An ordered list of keys to combine.</param>
        /// <returns>Combined registry key path.</returns>
        /// <example>
        /// string combinedKey = CombineKeys("HKEY_LOCAL_MACHINE", "SOFTWARE", "ELROVAN");
        /// <para>Will result in combinedKey = "HKEY_LOCAL_MACHINE\SOFTWARE\ELROVAN"</para>
        /// </example>
        public static string CombineKey(params string[] keys)
        {
            if (keys == null || keys.Length == 0)
                return CombineKey(string.Empty, keys);
            var combinedKey = keys[0];
            for (var i = 1; i < keys.Length; i++)
                combinedKey = CombineKey(combinedKey, keys[i]);
            return combinedKey;
        }

        /// <summary>
        /// Combines a key with an ordered list of sub keys using the registry path directory separator '\'.
        /// </summary>
        /// <param name="key">Base key</param>
        /// <param name="subKeys">Sub keys</param>
        /// <returns>Combined registry key path.</returns>
        /// <example>
        /// string combinedKey = CombineKey("HKEY_LOCAL_MACHINE\SOFTWARE", "ELROVAN", "Modules");
        /// <para>Will result in combinedKey = "HKEY_LOCAL_MACHINE\SOFTWARE\ELROVAN\Modules"</para>
        /// </example>
        public static string CombineKey(string key, params string[] subKeys)
        {
            var combinedKey = key;
            if (subKeys != null && subKeys.Length > 0)
            {
                foreach (var subKey in subKeys)
                    combinedKey = CombineKey(combinedKey, subKey);
            }
            else
            {
                combinedKey = CombineKey(string.Empty, key);
            }
            return combinedKey;
        }

        /// <summary>
        /// Combines two keys using the registry path directory separator '\'.
        /// </summary>
        /// <param name="key1">First key.</param>
        /// <param name="key2">Second key.</param>
        /// <returns>Combined registry key path.</returns>
        /// <example>
        /// string combinedKey = CombineKey("HKEY_LOCAL_MACHINE\Software", "ELROVAN");
        /// <para>Will result in combinedKey = "HKEY_LOCAL_MACHINE\Software\ELROVAN"</para>
        /// </example>
        public static string CombineKey(string key1, string key2)
        {
            var separator = '\\';
            return string.Format("{0}{1}{2}", key1.TrimEnd(separator), separator, key2.TrimStart(separator)).TrimEnd(separator);
        }

        #endregion

        #region Registry Locations

        public static IRegistryKeyReadOperations OpenKeyForReadOperations(RegistryLocation location)
        {
            return new RegistryKeyReadOperations(location);
        }

        public static IRegistryKeyModifyOperations OpenKeyForModifyOperations(
            RegistryLocation location,
            bool createVolatile = false)
        {
            return new RegistryKeyModifyOperations(location, createVolatile);
        }

        public static IRegistryKeyDeleteOperations OpenKeyForDeleteOperations(RegistryLocation location)
        {
            return new RegistryKeyDeleteOperations(location);
        }

        public static RegKeyInfo GetKeyInfo(RegistryLocation location)
        {
            RegistryKey regKey = null;
            RegKeyInfo regKeyInfo = null;
            try
            {
                if (OpenRegKey(location.Hive, location.View, location.Key, false, out regKey) == Result.OKResult)
                {
                    regKeyInfo = NativeMethods.QueryKeyInfo(regKey);
                }
            }
            catch (Exception ex)
            {
                var uniqueID = ConstructUniqueID(location.Hive, location.View, location.Key);
                ExceptionHandler.HandleException(ex, "Failed to query registry key info in '{0}'", uniqueID);
            }
            finally
            {
                CloseRegistryKey(ref regKey);
            }
            return regKeyInfo;
        }

        /// <summary>
        /// Constructs a unique ID, by combining the regView, regKey, valueName. Unique ID can be used identify a value.
        /// </summary>
        /// <param name="hive">RegistryHive to construct unique ID for.</param>
        /// <param name="view">RegistryView to construct unique ID for.</param>
        /// <param name="key">RegistryKey to construct the unique ID for.</param>
        /// <returns>Unique ID for the key.</returns>
        public static string ConstructUniqueID(RegistryHive hive, RegistryView view, string key)
        {
            var view2 = view == RegistryView.Default ? ((Environment.Is64BitProcess) ? RegistryView.Registry64 : RegistryView.Registry32).ToString() : view.ToString();
            return string.Format("UniqueID-RegView={0};RegKey={1}", view2, ConstructFullRegKey(hive, key)).ToLowerInvariant(); // Use invariant, because this is a unique identifier
        }

        public static string ConstructFullRegKey(RegistryHive hive, string key)
        {
            return string.Format(@"{0}\{1}", HiveToString(hive), key);
        }

        public static bool SplitFullRegKey(string fullRegKey, out RegistryHive hive, out string registryKey)
        {
            bool result = false;
            hive = default(RegistryHive);
            registryKey = string.Empty;
            try
            {
                if (string.IsNullOrWhiteSpace(fullRegKey))
                    return false;

                var items = fullRegKey.Split('\\');

                if (TryParseHive(items[0], out hive))
                {
                    registryKey = string.Join("\\", items, 1, items.Length - 1);
                    result = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return result;
        }

        /// <summary>
        /// Gets the registry hive display string based on the given hive.
        /// </summary>
        /// <param name="registryHive">Registry hive.</param>
        /// <returns>Display string.</returns>
        public static string HiveToString(RegistryHive registryHive)
        {
            switch (registryHive)
            {
                case RegistryHive.ClassesRoot:
                    return "HKEY_CLASSES_ROOT";
                case RegistryHive.CurrentUser:
                    return "HKEY_CURRENT_USER";
                case RegistryHive.LocalMachine:
                    return "HKEY_LOCAL_MACHINE";
                case RegistryHive.Users:
                    return "HKEY_USERS";
                case RegistryHive.CurrentConfig:
                    return "HKEY_CURRENT_CONFIG";
                case RegistryHive.PerformanceData:
                default:
                    return "HKEY_PERFORMANCE_DATA";
            }
        }

        public static bool CopySubKeyTree(
            RegistryLocation sourceLocation,
            RegistryLocation targetLocation,
            bool createVolatile = false,
            IEnumerable<string> excludeSourceKeys = null)
        {
            if (sourceLocation == null)
                throw new ArgumentNullException("sourceLocation");

            if (targetLocation == null)
                throw new ArgumentNullException("targetLocation");

            return CopySubKeyTree(
                sourceLocation.Hive,
                sourceLocation.View,
                sourceLocation.Key,
                targetLocation.Hive,
                targetLocation.View,
                targetLocation.Key,
                createVolatile,
                excludeSourceKeys);
        }

        public static bool CopyValues(RegistryLocation sourceLocation, RegistryLocation targetLocation, bool createVolatile = false)
        {
            if (sourceLocation == null)
                throw new ArgumentNullException("sourceLocation");

            if (targetLocation == null)
                throw new ArgumentNullException("targetLocation");

            return CopyValues(
                sourceLocation.Hive,
                sourceLocation.View,
                sourceLocation.Key,
                targetLocation.Hive,
                targetLocation.View,
                targetLocation.Key,
                createVolatile);
        }

        /// <summary>
        /// Copies all the registry keys, values, subkeys and the values of the subkeys from the RegistryLocation to the target location. Existing keys will not be overwritten by default.
        /// </summary>
        /// <param name="sourceHive">Hive from which to copy the keys.</param>
        /// <param name="registryFromKeyName">Source key from where to copy.</param>
        /// <param name="targetHive">Target hive.</param>
        /// <param name="targetKeyName">Target key to where to copy.</param>
        /// <param name="createVolatile">Specifies if the target key should be a volatile key.</param>
        /// <param name="excludeSourceKeys">List of full key names for a NEW or an EXISTING key to exclude from copy. If null, then nothing is excluded.</param>
        /// <returns>True if the registry key were copied successfully. False if the operation failed.</returns>
        /// <exception cref="ArgumentNullException">If any parameter except <paramref name="excludeSourceKeys"/> and <paramref name="createVolatile"/> is null or contains empty string.</exception>
        /// <remarks><para>This also handles the extra needed 'Wow6432Node' if appropriate withing the supplied path. This method does 'Write'</para>
        /// <para>It just calls the more complete override method by specifying <see cref="RegistryView.Default"/>.</para></remarks>
        public static bool CopySubKeyTree(
            RegistryHive sourceHive,
            string registryFromKeyName,
            RegistryHive targetHive,
            string targetKeyName,
            bool createVolatile = false,
            IEnumerable<string> excludeSourceKeys = null)
        {
            return CopySubKeyTree(sourceHive, RegistryView.Default, registryFromKeyName, targetHive, RegistryView.Default, targetKeyName, createVolatile, excludeSourceKeys);
        }

        /// <summary>
        /// Copies all the registry keys, values, subkeys and the values of the subkeys from the RegistryLocation to the target location. Existing keys will not be overwritten by default.
        /// </summary>
        /// <param name="sourceHive">Hive from which to copy the keys.</param>
        /// <param name="sourceView">The View of the registry to use.</param>
        /// <param name="sourceKeyName">Source key from where to copy.</param>
        /// <param name="targetHive">Target hive.</param>
        /// <param name="targetView">The View of the registry to use.</param>
        /// <param name="targetKeyName">Target key to where to copy.</param>
        /// <param name="createVolatile">Specifies if the target key should be a volatile key.</param>
        /// <param name="excludeSourceKeys">List of full key names for a NEW or an EXISTING key to exclude from copy. If null, then nothing in the tree is excluded.</param>
        /// <returns>True if the registry key were copied successfully. False if the operation failed.</returns>
        /// <exception cref="ArgumentNullException">If any parameter except <paramref name="excludeSourceKeys"/> and <paramref name="createVolatile"/> is null or contains empty string.</exception>
        /// <remarks><para>This also handles the extra needed 'Wow6432Node' if appropriate withing the supplied path. This method does 'Write'</para></remarks>
        public static bool CopySubKeyTree(
            RegistryHive sourceHive,
            RegistryView sourceView,
            string sourceKeyName,
            RegistryHive targetHive,
            RegistryView targetView,
            string targetKeyName,
            bool createVolatile = false,
            IEnumerable<string> excludeSourceKeys = null)
        {
            return CopySubKeyTreePrivate(
                sourceHive,
                sourceView,
                sourceKeyName,
                targetHive,
                targetView,
                targetKeyName,
                createVolatile,
                excludeSourceKeys != null ? excludeSourceKeys.Select(s => s.ToLowerInvariant()).ToList() : Enumerable.Empty<string>());
        }

        private static bool OpenForCopy(
            RegistryHive sourceHive,
            RegistryView sourceView,
            string sourceKeyName,
            RegistryHive targetHive,
            RegistryView targetView,
            string targetKeyName,
            bool createVolatile,
            out RegistryKey sourceKey,
            out RegistryKey targetKey)
        {
            bool hResult = false;
            sourceKey = null;
            targetKey = null;
            try
            {
                if (sourceHive == targetHive && sourceView == targetView && sourceKeyName == targetKeyName)
                {
                    // Copying into the same location is no-op
                    ELROVANDiagnostics.TraceWarning("Copy of keys at identical locations detected. Key = '{0}'. This is a no-op", sourceKeyName);
                    return false;
                }

                try
                {
                    if (OpenRegKey(sourceHive, sourceView, sourceKeyName, false, out sourceKey) != Result.OKResult)
                    {
                    	ELROVANDiagnostics.TraceWarning("Did not find the key, this scenario is OK. Probably the key has to be created new. Reg Key = '{0}'", sourceKeyName);
                    	return false;
                    }
                }
                catch (Exception ex)
                {
                    var uniqueID = ConstructUniqueID(sourceHive, sourceView, sourceKeyName);
                    ExceptionHandler.HandleException(ex, "Failed to open source registry key for copying. UniqueID: {0}", uniqueID);
                    return false;
                }

                try
                {
                    if (OpenRegKey(targetHive, targetView, targetKeyName, true, out targetKey, createVolatile) != Result.OKResult)
                    {
                        throw new ArgumentException(string.Format("Failed to create the target key. View={0};RegKey='{01}{02}'.", targetView, targetHive, targetKeyName), "targetKeyName");
                    }
                }
                catch (Exception ex)
                {
                    var uniqueID = ConstructUniqueID(targetHive, targetView, targetKeyName);
                    ExceptionHandler.HandleException(ex, "Exception occured opening the target key for copying. UniqueID: {0}.", uniqueID);
                    return false;
                }
                hResult = true;
            }
            finally
            {
                if (!hResult)
                {
                    CloseRegistryKey(ref sourceKey);
                    CloseRegistryKey(ref targetKey);
                }
            }
            return hResult;
        }

        /// <summary>
        /// Copies all the registry values from the source key to the target key. If the target key does not exists, it will be created.
        /// </summary>
        /// <param name="sourceHive">Source hive.</param>
        /// <param name="sourceView">Registry of source. Use this for differentiating 32 or 64 bit registry.</param>
        /// <param name="sourceKeyName">Source key name from where to copy the values.</param>
        /// <param name="targetHive">Target hive.</param>
        /// <param name="targetView">Registry of target. Use this for differentiating 32 or 64 bit registry.</param>
        /// <param name="targetKeyName">Target key name to where to copy the values.</param>
        /// <param name="createVolatile">Specifies if the target key should be a volatile key.</param>
        /// <returns>True if the values were copied successfully. False if the operation failed.</returns>
        /// <exception cref="ArgumentNullException">If any of the parameters are null or contains empty string.</exception>
        public static bool CopyValues(
            RegistryHive sourceHive,
            RegistryView sourceView,
            string sourceKeyName,
            RegistryHive targetHive,
            RegistryView targetView,
            string targetKeyName,
            bool createVolatile = false)
        {
            bool hResult = false;
            RegistryKey sourceKey = null, targetKey = null;
            try
            {
                if (OpenForCopy(sourceHive, sourceView, sourceKeyName, targetHive, targetView, targetKeyName, createVolatile, out sourceKey, out targetKey))
                {
                    hResult = CopyValues(sourceKey, targetKey);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                hResult = false;
            }
            finally
            {
                // Close all keys
                CloseRegistryKey(ref targetKey);
                CloseRegistryKey(ref sourceKey);
            }
            return hResult;
        }

        private static bool CopySubKeyTreePrivate(
            RegistryHive sourceHive,
            RegistryView sourceView,
            string sourceKeyName,
            RegistryHive targetHive,
            RegistryView targetView,
            string targetKeyName,
            bool createVolatile,
            IEnumerable<string> excludeSourceKeysLowerCase)
        {
            bool hResult = false;
            RegistryKey sourceKey = null, targetKey = null;
            try
            {
                if (OpenForCopy(sourceHive, sourceView, sourceKeyName, targetHive, targetView, targetKeyName, createVolatile, out sourceKey, out targetKey))
                {
                    if (CopyValues(sourceKey, targetKey))
                    {
                        // Recursively copy the keys within the specified key.
                        hResult = true;
                        foreach (string subKey in sourceKey.GetSubKeyNames())
                        {
                            var sourceSubKey = CombineKey(sourceKeyName, subKey);
                            if (!excludeSourceKeysLowerCase.Any(s => string.Equals(s, sourceSubKey.ToLowerInvariant())))
                            {
                                // Perform recursive copy
                                var targetSubKey = CombineKey(targetKeyName, subKey);
                                hResult = CopySubKeyTreePrivate(sourceHive, sourceView, sourceSubKey, targetHive, targetView, targetSubKey, createVolatile, excludeSourceKeysLowerCase);
                                if (!hResult)
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                hResult = false;
            }
            finally
            {
                // Close all keys
                CloseRegistryKey(ref targetKey);
                CloseRegistryKey(ref sourceKey);
            }
            return hResult;
        }

        /// <summary>
        /// Renames a registry key by copying all values and subkeys of the registry and deleting the old key.
        /// Returns true if the copying and deleting is successful, else returns false.
        /// Wraps CopySubKeyTree and Delete methods
        /// </summary>
        /// <param name="sourceHive">Specify the Registry Hive of the key to be renamed</param>
        /// <param name="sourceKeyName">Specify the Registrykey that needs to be renamed</param>
        /// <param name="targetHive">Specify the target Registry Hive where the source key needs to be renamed to</param>
        /// <param name="targetKeyName">Specify the name of the target Registrykey where the source key needs to be renamed to</param>
        /// <param name="createVolatile">Specify the createVolatile flag value</param>
        /// <returns></returns>
        public static bool RenameRegistrykey(
            RegistryHive sourceHive,
            string sourceKeyName,
            RegistryHive targetHive,
            string targetKeyName,
            bool createVolatile = false)
        {

            return RenameRegistrykey(sourceHive, RegistryView.Default, sourceKeyName, targetHive, RegistryView.Default, targetKeyName, createVolatile);
        }

        public static bool RenameRegistrykey(
            RegistryHive sourceHive,
            RegistryView sourceView,
            string sourceKeyName,
            RegistryHive targetHive,
            RegistryView targetView,
            string targetKeyName,
            bool createVolatile = false)
        {
            bool renamed = false;
            try
            {
                if (CopySubKeyTree(sourceHive, sourceView, sourceKeyName, targetHive, targetView, targetKeyName, createVolatile))
                    renamed = DeleteKey(sourceHive, sourceView, sourceKeyName);
            }
            catch (Exception)
            {
            }
            return renamed;
        }
        #endregion

        #region Set methods

        /// <summary>
        /// Writes a value of type 'RegistryValueKind.String' into a specific location in the registry. If the key does not exits, it will be created.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be written.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to write. Existing value will be overwritten. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="value">Value to write.</param>
        /// <param name="createVolatile">Specifies if the target key should be a volatile key.</param>
        /// <returns>OKResult if every thing succeeded, FailedResult otherwise.</returns>
        /// <exception cref="ArgumentNullException">If any of the given parameters are null or contains empty string except the <paramref name="value"/>.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        /// <exception cref="FailedResult">
        /// If the opening of the registry key fails for some reason.
        /// If the writing attempt of the value fails.
        /// </exception>
        /// <remarks>It will use local(default) value for values that are missing.</remarks>
        public static Result SetString(RegistryHive hive, string key, string valueName, string value, bool createVolatile = false)
        {
            return SetString(hive, RegistryView.Default, key, valueName, value, createVolatile);
        }
        /// <summary>
        /// Writes a value of type 'RegistryValueKind.String' into a specific sub location in the registry within the specified registry view. If the key does not exits, it will be created.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be written.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to write. Existing value will be overwritten. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="value">Value to write.</param>
        /// <param name="createVolatile">Specifies if the target key should be a volatile key.</param>
        /// <param name="view">Specify the specific view for registry access.</param>
        /// <returns>OKResult if every thing succeeded, FailedResult otherwise.</returns>
        /// <exception cref="ArgumentNullException">If any of the given parameters are null or contains empty string except the <paramref name="value"/>.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        /// <exception cref="FailedResult">
        /// If the opening of the registry key fails for some reason.
        /// If the writing attempt of the value fails.
        /// </exception>
        /// <remarks> It will use local(default) value for values that are missing.</remarks>
        public static Result SetString(RegistryHive hive, RegistryView view, string key, string valueName, string value, bool createVolatile = false)
        {
            return SetRegistryObject(hive, view, key, valueName, value, RegistryValueKind.String, createVolatile);
        }

        /// <summary>
        /// Writes a value of type 'RegistryValueKind.String' into a specific location in the registry. If the key does not exits, it will be created.
        /// </summary>
        /// <param name="registryLocation">Registry Location where the value will be written.</param>
        /// <param name="valueName">Name of the value to write. Existing value will be overwritten. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="value">Value to write.</param>
        /// <param name="createVolatile">Specifies if the target key should be a volatile key.</param>
        /// <returns>OKResult if every thing succeeded, FailedResult otherwise.</returns>
        /// <exception cref="ArgumentNullException">If any of the given parameters are null or contains empty string except the <paramref name="value"/>.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        /// <exception cref="FailedResult">
        /// If the opening of the registry key fails for some reason.
        /// If the writing attempt of the value fails.
        /// </exception>
        /// <remarks>It will use local(default) value for values that are missing.</remarks>
        public static Result SetString(RegistryLocation registryLocation, string valueName, string value, bool createVolatile = false)
        {
            return SetString(registryLocation.Hive, registryLocation.View, registryLocation.Key, valueName, value, createVolatile);
        }

        /// <summary>
        /// Writes a value of type 'RegistryValueKind.QWord' into a specific location in the registry. If the key does not exits, it will be created.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be written.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to write. Existing value will be overwritten. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="value">Value to write.</param>
        /// <param name="createVolatile">Specifies if the target key should be a volatile key.</param>
        /// <returns>OKResult if every thing succeeded, FailedResult otherwise.</returns>
        /// <exception cref="ArgumentNullException">If any of the given parameters are null or contains empty string except the <paramref name="value"/>..</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        /// <exception cref="FailedResult">
        /// If the opening of the registry key fails for some reason.
        /// If the writing attempt of the value fails.
        /// </exception>
        /// <remarks>It will use local(default) value for values that are missing.</remarks>
        public static Result SetQWord(RegistryHive hive, string key, string valueName, long value, bool createVolatile = false)
        {
            return SetQWord(hive, RegistryView.Default, key, valueName, value, createVolatile);
        }
        /// <summary>
        /// Writes a value of type 'RegistryValueKind.QWord' into a specific sub location in the registry within the specified registry view. If the key does not exits, it will be created.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be written.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to write. Existing value will be overwritten. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="value">Value to write.</param>
        /// <param name="createVolatile">Specifies if the target key should be a volatile key.</param>
        /// <param name="view">Specify the specific view for registry access.</param>
        /// <returns>OKResult if every thing succeeded, FailedResult otherwise.</returns>
        /// <exception cref="ArgumentNullException">If any of the given parameters are null or contains empty string except the <paramref name="value"/>..</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        /// <exception cref="FailedResult">
        /// If the opening of the registry key fails for some reason.
        /// If the writing attempt of the value fails.
        /// </exception>
        /// <remarks> It will use local(default) value for values that are missing.</remarks>
        public static Result SetQWord(RegistryHive hive, RegistryView view, string key, string valueName, long value, bool createVolatile = false)
        {
            return SetRegistryObject(hive, view, key, valueName, value, RegistryValueKind.QWord,createVolatile);
        }

        /// <summary>
        /// Writes a value of type 'RegistryValueKind.QWord' into a specific location in the registry. If the key does not exits, it will be created.
        /// </summary>
        /// <param name="registryLocation">Registry Location where the value will be written.</param>
        /// <param name="valueName">Name of the value to write. Existing value will be overwritten. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="value">Value to write.</param>
        /// <param name="createVolatile">Specifies if the target key should be a volatile key.</param>
        /// <returns>OKResult if every thing succeeded, FailedResult otherwise.</returns>
        /// <exception cref="ArgumentNullException">If any of the given parameters are null or contains empty string except the <paramref name="value"/>..</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        /// <exception cref="FailedResult">
        /// If the opening of the registry key fails for some reason.
        /// If the writing attempt of the value fails.
        /// </exception>
        /// <remarks>It will use local(default) value for values that are missing.</remarks>
        public static Result SetQWord(RegistryLocation registryLocation, string valueName, long value, bool createVolatile = false)
        {
            return SetQWord(registryLocation.Hive, registryLocation.View, registryLocation.Key, valueName, value, createVolatile);
        }

        /// <summary>
        /// Writes a value of type 'RegistryValueKind.DWord' into a specific location in the registry. If the key does not exits, it will be created.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be written.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to write. Existing value will be overwritten. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="value">Value to write.</param>
        /// <param name="createVolatile">Specifies if the target key should be a volatile key.</param>
        /// <returns>OKResult if every thing succeeded, FailedResult otherwise.</returns>
        /// <exception cref="ArgumentNullException">If any of the given parameters are null or contains empty string except the <paramref name="value"/>..</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        /// <exception cref="FailedResult">
        /// If the opening of the registry key fails for some reason.
        /// If the writing attempt of the value fails.
        /// </exception>
        /// <remarks>It will use local(default) value for values that are missing.</remarks>
        public static Result SetDWord(RegistryHive hive, string key, string valueName, int value, bool createVolatile = false)
        {
            return SetDWord(hive, RegistryView.Default, key, valueName, value, createVolatile);
        }
        /// <summary>
        /// Writes a value of type 'RegistryValueKind.DWord' into a specific sub location in the registry within the specified registry view. If the key does not exits, it will be created.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be written.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to write. Existing value will be overwritten. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="value">Value to write.</param>
        /// <param name="createVolatile">Specifies if the target key should be a volatile key.</param>
        /// <param name="view">Specify the specific view for registry access.</param>
        /// <returns>OKResult if every thing succeeded, FailedResult otherwise.</returns>
        /// <exception cref="ArgumentNullException">If any of the given parameters are null or contains empty string except the <paramref name="value"/>..</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        /// <exception cref="FailedResult">
        /// If the opening of the registry key fails for some reason.
        /// If the writing attempt of the value fails.
        /// </exception>
        /// <remarks> It will use local(default) value for values that are missing.</remarks>
        public static Result SetDWord(RegistryHive hive, RegistryView view, string key, string valueName, int value, bool createVolatile = false)
        {
            return SetRegistryObject(hive, view, key, valueName, value, RegistryValueKind.DWord,createVolatile);
        }

        /// <summary>
        /// Writes a value of type 'RegistryValueKind.DWord' into a specific location in the registry. If the key does not exits, it will be created.
        /// </summary>
        /// <param name="registryLocation">Registry Location where the value will be written.</param>
        /// <param name="valueName">Name of the value to write. Existing value will be overwritten. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="value">Value to write.</param>
        /// <param name="createVolatile">Specifies if the target key should be a volatile key.</param>
        /// <returns>OKResult if every thing succeeded, FailedResult otherwise.</returns>
        /// <exception cref="ArgumentNullException">If any of the given parameters are null or contains empty string except the <paramref name="value"/>..</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        /// <exception cref="FailedResult">
        /// If the opening of the registry key fails for some reason.
        /// If the writing attempt of the value fails.
        /// </exception>
        /// <remarks>It will use local(default) value for values that are missing.</remarks>
        public static Result SetDWord(RegistryLocation registryLocation, string valueName, int value, bool createVolatile = false)
        {
            return SetDWord(registryLocation.Hive, registryLocation.View, registryLocation.Key, valueName, value, createVolatile);
        }

        /// <summary>
        /// Writes a value of type 'RegistryValueKind.DWord' into a specific location in the registry with the given View. If the key does not exists, it will be created.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be written.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to write. Existing value will be overwritten. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="value">Value to write.</param>
        /// <param name="createVolatile">Specifies if the target key should be a volatile key.</param>
        /// <returns>OKResult if every thing succeeded, FailedResult otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="hive"/>, <paramref name="key"/> or <paramref name="valueName"/> is null.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        /// <exception cref="FailedResult">
        /// If the opening of the registry key fails for some reason.
        /// If the writing attempt of the value fails.
        /// </exception>
        /// <remarks>It will use local(default) value for values that are missing.</remarks>
        public static Result SetBooleanAsDWord(RegistryHive hive, string key, string valueName, bool value, bool createVolatile = false)
        {
            return SetBooleanAsDWord(hive, RegistryView.Default, key, valueName, value, createVolatile);
        }

        public static Result SetBooleanAsDWord(RegistryLocation registryLocation, string valueName, bool value, bool createVolatile = false)
        {
            return SetBooleanAsDWord(registryLocation.Hive, registryLocation.View, registryLocation.Key, valueName, value, createVolatile);
        }

        /// <summary>
        /// Writes a value of type 'RegistryValueKind.DWord' into a specific location in the registry with the given View. If the key does not exists, it will be created.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be written.</param>
        /// <param name="view">The View of the registry.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to write. Existing value will be overwritten. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="value">Value to write.</param>
        /// <param name="createVolatile">Specifies if the target key should be a volatile key.</param>
        /// <returns>OKResult if every thing succeeded, FailedResult otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="hive"/>, <paramref name="key"/> or <paramref name="valueName"/> is null.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        /// <exception cref="FailedResult">
        /// If the opening of the registry key fails for some reason.
        /// If the writing attempt of the value fails.
        /// </exception>
        /// <remarks>It will use local(default) value for values that are missing.</remarks>
        public static Result SetBooleanAsDWord(RegistryHive hive, RegistryView view, string key, string valueName, bool value, bool createVolatile = false)
        {
            var v = value.ToInt();
            return SetDWord(hive, view, key, valueName, v, createVolatile);
        }

        /// <summary>
        /// Writes a boolean value into the specific location in the registry as string of type 'RegistryKind.String'. The string written will be "Yes" or "No". The DWord version of the method is preferred.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be written.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to write. Existing value will be overwritten. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="value">Value to write.</param>
        /// <param name="createVolatile">Specifies if the target key should be a volatile key.</param>
        /// <returns>OKResult if every thing succeeded, FailedResult otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="hive"/>, <paramref name="key"/> or <paramref name="valueName"/> is null.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        /// <exception cref="FailedResult">
        /// If the opening of the registry key fails for some reason.
        /// If the writing attempt of the value fails.
        /// </exception>
        /// <remarks>It will use local(default) value for values that are missing.</remarks>
        public static Result SetBooleanAsString(RegistryHive hive, string key, string valueName, bool value, bool createVolatile = false)
        {
            return SetBooleanAsString(hive, RegistryView.Default, key, valueName, value, createVolatile);
        }

        public static Result SetBooleanAsString(RegistryHive hive, string key, string valueName, bool value, BooleanStringRepresentation representation, bool createVolatile = false)
        {
            return SetBooleanAsString(hive, RegistryView.Default, key, valueName, value, representation, createVolatile);
        }

        public static Result SetBooleanAsString(RegistryLocation registryLocation, string valueName, bool value, bool createVolatile = false)
        {
            return SetBooleanAsString(registryLocation.Hive, registryLocation.View, registryLocation.Key, valueName, value, createVolatile);
        }

        public static Result SetBooleanAsString(
            RegistryLocation registryLocation,
            string valueName,
            bool value,
            BooleanStringRepresentation representation,
            bool createVolatile = false)
        {
            return SetBooleanAsString(registryLocation.Hive, registryLocation.View, registryLocation.Key, valueName, value, representation, createVolatile);
        }

        /// <summary>
        /// Writes a boolean value into the specific location in the registry as string of type 'RegistryKind.String'. The string written will be "Yes" or "No". The DWord version of the method is preferred.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be written.</param>
        /// <param name="view">The View of the registry.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to write. Existing value will be overwritten. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="value">Value to write.</param>
        /// <param name="createVolatile">Specifies if the target key should be a volatile key.</param>
        /// <returns>OKResult if every thing succeeded, FailedResult otherwise.</returns>
        public static Result SetBooleanAsString(RegistryHive hive, RegistryView view, string key, string valueName, bool value, bool createVolatile = false)
        {
            return SetBooleanAsString(hive, view, key, valueName, value, BooleanStringRepresentation.YesNo, createVolatile);
        }

        /// <summary>
        /// Writes a boolean value into the specific location in the registry as string of type 'RegistryKind.String'.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be written.</param>
        /// <param name="view">The View of the registry.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to write. Existing value will be overwritten. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="value">Value to write.</param>
        /// <param name="representation">Boolean string representation that will be used for storing the boolean in the registry.</param>
        /// <param name="createVolatile">Specifies if the target key should be a volatile key.</param>
        /// <returns>OKResult if every thing succeeded, FailedResult otherwise.</returns>
        public static Result SetBooleanAsString(RegistryHive hive, RegistryView view, string key, string valueName, bool value, BooleanStringRepresentation representation, bool createVolatile = false)
        {
            var v = value.ToBoolString(representation);
            return SetString(hive, view, key, valueName, v, createVolatile);
        }

        /// <summary>
        /// Writes a value of type 'RegistryValueKind.ExpandString' into a specific location in the registry. If the key does not exits, it will be created.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be written.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to write. Existing value will be overwritten. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="value">Value to write.</param>
        /// <param name="createVolatile">Specifies if the target key should be a volatile key.</param>
        /// <returns>OKResult if every thing succeeded, FailedResult otherwise.</returns>
        /// <exception cref="ArgumentNullException">If any of the given parameters are null or contains empty string except the <paramref name="value"/>.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        /// <exception cref="FailedResult">
        /// If the opening of the registry key fails for some reason.
        /// If the writing attempt of the value fails.
        /// </exception>
        /// <remarks><para>It will use local(default) value for values that are missing.</para>
        /// <para>Expand string can have environment string like %appdata%, %systemroot% in it.</para></remarks>
        public static Result SetExpandString(RegistryHive hive, string key, string valueName, string value, bool createVolatile = false)
        {
            return SetExpandString(hive, RegistryView.Default, key, valueName, value, createVolatile);
        }
        /// <summary>
        /// Writes a value of type 'RegistryValueKind.ExpandString' into a specific location in the registry in the specified registry View. If the key does not exits, it will be created.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be written.</param>
        /// <param name="view">Registry View of the registry in a ExpandString value will be written.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to write. Existing value will be overwritten. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="value">Value to write.</param>
        /// <param name="createVolatile">Specifies if the target key should be a volatile key.</param>
        /// <returns>OKResult if every thing succeeded, FailedResult otherwise.</returns>
        /// <exception cref="ArgumentNullException">If any of the given parameters are null or contains empty string except the <paramref name="value"/>.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        /// <exception cref="FailedResult">
        /// If the opening of the registry key fails for some reason.
        /// If the writing attempt of the value fails.
        /// </exception>
        /// <remarks><para>It will use local(default) value for values that are missing.</para>
        /// <para>Expand string can have environment string like %appdata%, %systemroot% in it.</para></remarks>
        public static Result SetExpandString(RegistryHive hive, RegistryView view, string key, string valueName, string value, bool createVolatile = false)
        {
            return SetRegistryObject(hive, view, key, valueName, value, RegistryValueKind.ExpandString,createVolatile);
        }

        /// <summary>
        /// Writes a value of type 'RegistryValueKind.ExpandString' into a specific location in the registry. If the key does not exits, it will be created.
        /// </summary>
        /// <param name="registryLocation">Registry Location where the value will be written.</param>
        /// <param name="valueName">Name of the value to write. Existing value will be overwritten. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="value">Value to write.</param>
        /// <param name="createVolatile">Specifies if the target key should be a volatile key.</param>
        /// <returns>OKResult if every thing succeeded, FailedResult otherwise.</returns>
        /// <exception cref="ArgumentNullException">If any of the given parameters are null or contains empty string except the <paramref name="value"/>.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        /// <exception cref="FailedResult">
        /// If the opening of the registry key fails for some reason.
        /// If the writing attempt of the value fails.
        /// </exception>
        /// <remarks><para>It will use local(default) value for values that are missing.</para>
        /// <para>Expand string can have environment string like %appdata%, %systemroot% in it.</para></remarks>
        public static Result SetExpandString(RegistryLocation registryLocation, string valueName, string value, bool createVolatile = false)
        {
            return SetExpandString(registryLocation.Hive, registryLocation.View, registryLocation.Key, valueName, value, createVolatile);
        }

        /// <summary>
        /// Writes a value of type 'RegistryValueKind.MultiString' into a specific location in the registry. If the key does not exits, it will be created.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be written.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to write. Existing value will be overwritten. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="value">Value to write.</param>
        /// <param name="createVolatile">Specifies if the target key should be a volatile key.</param>
        /// <returns>OKResult if every thing succeeded, FailedResult otherwise.</returns>
        /// <exception cref="ArgumentNullException">If any of the given parameters are null or contains empty string except the <paramref name="value"/>.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        /// <exception cref="FailedResult">
        /// If the opening of the registry key fails for some reason.
        /// If the writing attempt of the value fails.
        /// </exception>
        /// <remarks>It will use local(default) value for values that are missing.</remarks>
        public static Result SetMultiString(RegistryHive hive, string key, string valueName, string[] value, bool createVolatile = false)
        {
            return SetMultiString(hive, RegistryView.Default, key, valueName, value, createVolatile);
        }
        /// <summary>
        /// Writes a value of type 'RegistryValueKind.MultiString' into a specific location in the registry in the specified registry view. If the key does not exits, it will be created.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be written.</param>
        /// <param name="view">Registry View of the registry.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to write. Existing value will be overwritten. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="value">Value to write.</param>
        /// <param name="createVolatile">Specifies if the target key should be a volatile key.</param>
        /// <returns>OKResult if every thing succeeded, FailedResult otherwise.</returns>
        /// <exception cref="ArgumentNullException">If any of the given parameters are null or contains empty string except the <paramref name="value"/>.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        /// <exception cref="FailedResult">
        /// If the opening of the registry key fails for some reason.
        /// If the writing attempt of the value fails.
        /// </exception>
        /// <remarks>It will use local(default) value for values that are missing.</remarks>
        public static Result SetMultiString(RegistryHive hive, RegistryView view, string key, string valueName, string[] value, bool createVolatile = false)
        {
            return SetRegistryObject(hive, view, key, valueName, value, RegistryValueKind.MultiString, createVolatile: createVolatile);
        }

        /// <summary>
        /// Writes a value of type 'RegistryValueKind.MultiString' into a specific location in the registry. If the key does not exits, it will be created.
        /// </summary>
        /// <param name="registryLocation">Registry Location where the value will be written.</param>
        /// <param name="valueName">Name of the value to write. Existing value will be overwritten. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="value">Value to write.</param>
        /// <returns>OKResult if every thing succeeded, FailedResult otherwise.</returns>
        /// <exception cref="ArgumentNullException">If any of the given parameters are null or contains empty string except the <paramref name="value"/>.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        /// <exception cref="FailedResult">
        /// If the opening of the registry key fails for some reason.
        /// If the writing attempt of the value fails.
        /// </exception>
        /// <remarks>It will use local(default) value for values that are missing.</remarks>
        public static Result SetMultiString(RegistryLocation registryLocation, string valueName, string[] value, bool createVolatile = false)
        {
            return SetMultiString(registryLocation.Hive, registryLocation.View, registryLocation.Key, valueName, value, createVolatile);
        }

        /// <summary>
        /// Writes a value of type 'RegistryValueKind.Binary' into a specific location in the registry. If the key does not exits, it will be created.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be written.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to write. Existing value will be overwritten. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="value">Value to write.</param>
        /// <param name="createVolatile">Specifies if the target key should be a volatile key.</param>
        /// <returns>OKResult if every thing succeeded, FailedResult otherwise.</returns>
        /// <exception cref="ArgumentNullException">If any of the given parameters are null or contains empty string except the <paramref name="value"/>.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        /// <exception cref="FailedResult">
        /// If the opening of the registry key fails for some reason.
        /// If the writing attempt of the value fails.
        /// </exception>
        /// <remarks>It will use local(default) value for values that are missing.</remarks>
        public static Result SetBinary(RegistryHive hive, string key, string valueName, byte[] value, bool createVolatile = false)
        {
            return SetBinary(hive, RegistryView.Default, key, valueName, value, createVolatile);
        }
        /// <summary>
        /// Writes a value of type 'RegistryValueKind.Binary' into a specific location in the registry in the specified registry view. If the key does not exits, it will be created.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be written.</param>
        /// <param name="view">Registry View of the registry.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to write. Existing value will be overwritten. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="value">Value to write.</param>
        /// <param name="createVolatile">Specifies if the target key should be a volatile key.</param>
        /// <returns>OKResult if every thing succeeded, FailedResult otherwise.</returns>
        /// <exception cref="ArgumentNullException">If any of the given parameters are null or contains empty string except the <paramref name="value"/>.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        /// <exception cref="FailedResult">
        /// If the opening of the registry key fails for some reason.
        /// If the writing attempt of the value fails.
        /// </exception>
        /// <remarks>It will use local(default) value for values that are missing.</remarks>
        public static Result SetBinary(RegistryHive hive, RegistryView view, string key, string valueName, byte[] value, bool createVolatile = false)
        {
            return SetRegistryObject(hive, view, key, valueName, value, RegistryValueKind.Binary, createVolatile: createVolatile);
        }

        /// <summary>
        /// Writes a value of type 'RegistryValueKind.Binary' into a specific location in the registry. If the key does not exits, it will be created.
        /// </summary>
        /// <param name="registryLocation">Registry Location where the value will be written.</param>
        /// <param name="valueName">Name of the value to write. Existing value will be overwritten. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="value">Value to write.</param>
        /// <param name="createVolatile">Specifies if the target key should be a volatile key.</param>
        /// <returns>OKResult if every thing succeeded, FailedResult otherwise.</returns>
        /// <exception cref="ArgumentNullException">If any of the given parameters are null or contains empty string except the <paramref name="value"/>.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        /// <exception cref="FailedResult">
        /// If the opening of the registry key fails for some reason.
        /// If the writing attempt of the value fails.
        /// </exception>
        /// <remarks>It will use local(default) value for values that are missing.</remarks>
        public static Result SetBinary(RegistryLocation registryLocation, string valueName, byte[] value, bool createVolatile = false)
        {
            return SetBinary(registryLocation.Hive, registryLocation.View, registryLocation.Key, valueName, value, createVolatile);
        }
        #endregion

        #region Get methods

        /// <summary>
        /// Returns sub key names of a specific location in the registry. Returns empty list of the key does not exists.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be written.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <returns>List of sub keys.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="hive"/> and <paramref name="key"/> is null.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static List<string> GetSubKeyNames(RegistryHive hive, string key)
        {
            return GetSubKeyNames(hive, RegistryView.Default, key);
        }
        /// <summary>
        /// Returns sub key names of a specific location in the registry in the specified registry view. Returns empty list of the key does not exists.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be written.</param>
        /// <param name="view">Regsitry View.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <returns>List of sub keys.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="hive"/> and <paramref name="key"/> is null.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static List<string> GetSubKeyNames(RegistryHive hive, RegistryView view, string key)
        {
            var subKeyNames = new List<string>();
            RegistryKey regKey = null;
            try
            {
                if (OpenRegKey(hive, view, key, false, out regKey) == Result.OKResult)
                {
                    subKeyNames.AddRange(regKey.GetSubKeyNames());
                }
            }
            catch (Exception ex)
            {
                var uniqueID = ConstructUniqueID(hive, view, key);
                ExceptionHandler.HandleException(ex, "Failed to query sub keys of the key. UniqueID: '{0}'", uniqueID);
            }
            finally
            {
                CloseRegistryKey(ref regKey);
            }
            return subKeyNames;
        }

        /// <summary>
        /// Returns sub key names of a specific location in the registry. Returns empty list of the key does not exists.
        /// </summary>
        /// <param name="registryLocation">Registry Location</param>
        /// <returns>List of sub keys.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="registryLocation"/>is null.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static List<string> GetSubKeyNames(RegistryLocation registryLocation)
        {
            return GetSubKeyNames(registryLocation.Hive, registryLocation.View, registryLocation.Key);
        }

        /// <summary>
        /// Returns names of all the values stored within a specific key in the registry. Returns empty list if the key does not exits.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be written.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <returns>List of the value names.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="hive"/> and <paramref name="key"/> is null.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static List<string> GetValueNames(RegistryHive hive, string key)
        {
            return GetValueNames(hive, RegistryView.Default, key);
        }
        /// <summary>
        /// Returns names of all the values stored within a specific key in the registry view. Returns empty list if the key does not exits.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be written.</param>
        /// <param name="view">Registry view of the registry.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <returns>List of the value names.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="hive"/> and <paramref name="key"/> is null.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static List<string> GetValueNames(RegistryHive hive, RegistryView view, string key)
        {
            var valueNames = new List<string>();
            RegistryKey regKey = null;
            try
            {
                if (OpenRegKey(hive, view, key, false, out regKey) == Result.OKResult)
                {
                    valueNames.AddRange(regKey.GetValueNames());
                }
            }
            catch (Exception ex)
            {
                var uniqueID = ConstructUniqueID(hive, view, key);
                ExceptionHandler.HandleException(ex, "Failed to query value names in key. UniqueID: '{0}'", uniqueID);
            }
            finally
            {
                CloseRegistryKey(ref regKey);
            }
            return valueNames;
        }

        /// <summary>
        /// Returns names of all the values stored within a specific key in the registry view. Returns empty list if the key does not exits.
        /// </summary>
        /// <param name="registryLocation">Registry Location</param>
        /// <returns>List of the value names.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="registryLocation"/> is null.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static List<string> GetValueNames(RegistryLocation registryLocation)
        {
            return GetValueNames(registryLocation.Hive, registryLocation.View, registryLocation.Key);
        }

        /// <summary>
        /// Gets the value kind of the value as specified in the registry.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be written.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to write. Existing value will be overwritten. Do not use the (Default) Key here, instead use empty string.</param>
        /// <returns>Returns the <see cref="RegistryValueKind"/> of the value as stored in the registry else returns RegistryValueKind.Unknown if there is any error encountered while retrieving the value kind or for any unsupported RegistryValueKind.</returns>
        /// <exception cref="ArgumentNullException"> If the <paramref name="key"/> or <paramref name="valueName"/> is null.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static RegistryValueKind GetValueKind(RegistryHive hive, string key, string valueName)
        {
            return GetValueKind(hive, RegistryView.Default, key, valueName);
        }
        /// <summary>
        /// Gets the value kind of the value as specified in the registry.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be written.</param>
        /// <param name="view">Registry view of the registry.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to write. Existing value will be overwritten. Do not use the (Default) Key here, instead use empty string.</param>
        /// <returns>Returns the <see cref="RegistryValueKind"/> of the value as stored in the registry else returns RegistryValueKind.Unknown if there is any error encountered while retrieving the value kind or for any unsupported RegistryValueKind.</returns>
        /// <exception cref="ArgumentNullException"> If the <paramref name="key"/> or <paramref name="valueName"/> is null.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static RegistryValueKind GetValueKind(RegistryHive hive, RegistryView view, string key, string valueName)
        {
            var result = RegistryValueKind.Unknown;
            RegistryKey regKey = null;
            try
            {
                if (OpenRegKey(hive, view, key, false, out regKey) == Result.OKResult)
                {
                    result = regKey.GetValueKind(valueName);
                }
            }
            catch (Exception ex)
            {
                var uniqueID = ConstructUniqueID(hive, view, key);
                ExceptionHandler.HandleException(ex, "Failed to query value '{1}' in key. UniqueID: '{0}'", uniqueID, valueName);
            }
            finally
            {
                CloseRegistryKey(ref regKey);
            }
            return result;
        }

        /// <summary>
        /// Gets the value kind of the value as specified in the registry.
        /// </summary>
        /// <param name="registryLocation">Registry Location</param>
        /// <param name="valueName">Name of the value to write. Existing value will be overwritten. Do not use the (Default) Key here, instead use empty string.</param>
        /// <returns>Returns the <see cref="RegistryValueKind"/> of the value as stored in the registry else returns RegistryValueKind.Unknown if there is any error encountered while retrieving the value kind or for any unsupported RegistryValueKind.</returns>
        /// <exception cref="ArgumentNullException"> If the <paramref name="registryLocation"/> or <paramref name="valueName"/> is null.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static RegistryValueKind GetValueKind(RegistryLocation registryLocation, string valueName)
        {
            return GetValueKind(registryLocation.Hive, registryLocation.View, registryLocation.Key, valueName);
        }

        /// <summary>
        /// Gets the long/int64 value corresponding to the name from the first matching key. If the value does not exists on any of the keys, the default value is returned.
        ///
        /// It should be stored as a the "QWord" value type in the Windows registry. If the value is not of the specified kind, the value will be converted to it from its original format.
        /// </summary>
        /// <param name="registryLocations">Registry locations to inspect for the value</param>
        /// <param name="valueName">Name of the value to read. Existing value will be returned. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="defaultValue">The value to return if the value is not found in any of the locations or if the existing value cannot be converted to the specified format.</param>
        /// <returns>Stored value, if it exists, <paramref name="defaultValue"/> value is returned otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="valueName"/> is null.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static long GetQWord(IEnumerable<RegistryLocation> registryLocations, string valueName, long defaultValue)
        {
            foreach (var registryLocation in registryLocations)
            {
                if (ValueExists(registryLocation, valueName))
                {
                    return GetQWord(registryLocation, valueName, defaultValue);
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets the double word value corresponding to the name from the first matching key. If the value does not exists on any of the keys, the default value is returned.
        ///
        /// It should be stored as a the "QWord" value type in the Windows registry. If the value is not of the specified kind, the value will be converted to it from its original format.
        /// </summary>
        /// <param name="registryLocation">Registry hive where the value will be read.</param>
        /// <param name="valueName">Name of the value to read. Existing value will be returned. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="defaultValue">The value to return if the value is not found or if the existing value cannot be converted to the specified format.</param>
        /// <returns>Stored value, if it exists, <paramref name="defaultValue"/> value is returned otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="valueName"/> is null.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static long GetQWord(RegistryLocation registryLocation, string valueName, long defaultValue)
        {
            return GetQWord(registryLocation.Hive, registryLocation.View, registryLocation.Key, valueName, defaultValue);
        }
        /// <summary>
        /// Gets the long/int64 value corresponding to the name. If the value does not exists, the default value is returned.
        ///
        /// It should be stored as a the "QWord" value type in the Windows registry. If the value is not of the specified kind, the value will be converted to it from its original format.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be read.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to read. Existing value will be returned. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="defaultValue">The value to return if the value is not found or if the existing value cannot be converted to the specified format.</param>
        /// <returns>Stored value, if it exists, <paramref name="defaultValue"/> value is returned otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="key"/> or <paramref name="valueName"/> is null/empty string.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static long GetQWord(RegistryHive hive, string key, string valueName, long defaultValue)
        {
            return GetQWord(hive, RegistryView.Default, key, valueName, defaultValue);
        }
        /// <summary>
        /// Gets the long/int64 value corresponding to the name from the specified registry view If the value does not exists, the default value is returned.
        ///
        /// It should be stored as a the "QWord" value type in the Windows registry. If the value is not of the specified kind, the value will be converted to it from its original format.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be read.</param>
        /// <param name="view">Registry View.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to read. Existing value will be returned. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="defaultValue">The value to return if the value is not found or if the existing value cannot be converted to the specified format.</param>
        /// <returns>Stored value, if it exists, <paramref name="defaultValue"/> value is returned otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="key"/> or <paramref name="valueName"/> is null/empty string.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static long GetQWord(RegistryHive hive, RegistryView view, string key, string valueName, long defaultValue)
        {
            var result = defaultValue;
            try
            {
                result = Convert.ToInt64(GetObject(hive, view, key, valueName, defaultValue));
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return result;
        }

        /// <summary>
        /// Gets the integer value corresponding to the name from the first matching key. If the value does not exists on any of the keys, the default value is returned.
        ///
        /// It should be stored as a the "DWord" value type in the Windows registry. If the value is not of the specified kind, the value will be converted to it from its original format.
        /// </summary>
        /// <param name="registryLocations">Registry locations to inspect for the value</param>
        /// <param name="valueName">Name of the value to read. Existing value will be returned. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="defaultValue">The value to return if the value is not found in any of the locations or if the existing value cannot be converted to the specified format.</param>
        /// <returns>Stored value, if it exists, <paramref name="defaultValue"/> value is returned otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="valueName"/> is null.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static int GetDWord(IEnumerable<RegistryLocation> registryLocations, string valueName, int defaultValue)
        {
            foreach (var registryLocation in registryLocations)
            {
                if (ValueExists(registryLocation, valueName))
                {
                    return GetDWord(registryLocation, valueName, defaultValue);
                }
            }

            return defaultValue;
        }

        public static int GetDWord(RegistryLocation registryLocation, string valueName, int defaultValue)
        {
            return GetDWord(registryLocation.Hive, registryLocation.View, registryLocation.Key, valueName, defaultValue);
        }

        /// <summary>
        /// Gets the integer value corresponding to the name from the specified registry view. If the value does not exists, the default value is returned.
        ///
        /// It should be stored as a the "DWord" value type in the Windows registry. If the value is not of the specified kind, the value will be converted to it from its original format.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be read.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to read. Existing value will be returned. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="defaultValue">The value to return if the value is not found or if the existing value cannot be converted to the specified format.</param>
        /// <returns>Stored value, if it exists, <paramref name="defaultValue"/> value is returned otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="key"/> or <paramref name="valueName"/> is null/empty string.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static int GetDWord(RegistryHive hive, string key, string valueName, int defaultValue)
        {
            return GetDWord(hive, RegistryView.Default, key, valueName, defaultValue);
        }

        /// <summary>
        /// Gets the integer value corresponding to the name from the specified registry view. If the value does not exists, the default value is returned.
        /// 
        /// It should be stored as a the "DWord" value type in the Windows registry. If the value is not of the specified kind, the value will be converted to it from its original format.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be read.</param>
        /// <param name="view">Registry View.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to read. Existing value will be returned. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="defaultValue">The value to return if the value is not found or if the existing value cannot be converted to the specified format.</param>
        /// <returns>Stored value, if it exists, <paramref name="defaultValue"/> value is returned otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="key"/> or <paramref name="valueName"/> is null/empty string.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static int GetDWord(RegistryHive hive, RegistryView view, string key, string valueName, int defaultValue)
        {
            var result = defaultValue;
            try
            {
                result = Convert.ToInt32(GetObject(hive, view, key, valueName, defaultValue));
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return result;
        }

        /// <summary>
        /// Gets the boolean value corresponding to the name from the first matching key. If the value does not exists on any of the keys, the default value is returned.
        ///
        /// It should be stored as a the "DWord" value type in the Windows registry. If the value is not of the specified kind, the value will be converted to it from its original format.
        /// </summary>
        /// <param name="registryLocations">Registry locations to inspect for the value</param>
        /// <param name="valueName">Name of the value to read. Existing value will be returned. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="defaultValue">The value to return if the value is not found in any of the locations or if the existing value cannot be converted to the specified format.</param>
        /// <returns>Stored value, if it exists, <paramref name="defaultValue"/> value is returned otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="valueName"/> is null.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static bool GetBooleanFromDWord(IEnumerable<RegistryLocation> registryLocations, string valueName, bool defaultValue)
        {
            foreach (var registryLocation in registryLocations)
            {
                if (ValueExists(registryLocation, valueName))
                {
                    return GetBooleanFromDWord(registryLocation, valueName, defaultValue);
                }
            }

            return defaultValue;
        }

        public static bool GetBooleanFromDWord(RegistryLocation registryLocation, string valueName, bool defaultValue)
        {
            return GetBooleanFromDWord(registryLocation.Hive, registryLocation.View, registryLocation.Key, valueName, defaultValue);
        }

        /// <summary>
        /// Gets the boolean value corresponding to the name. If the value does not exists, the default value is returned.
        ///
        /// It should be stored as the "DWord" value type in the Windows registry. If the value is not of the specified kind, the value will be converted to it from its original format.
        /// It will return true if value read is '1' and false if the value is '0' and default if any other value is read.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be read.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to read. Existing value will be returned. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="defaultValue">The value to return if the value is not found in any of the locations or if the existing value cannot be converted to the specified format.</param>
        /// <returns>Stored value, if it exists, <paramref name="defaultValue"/> value is returned otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="key"/> or <paramref name="valueName"/> is null/empty string.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static bool GetBooleanFromDWord(RegistryHive hive, string key, string valueName, bool defaultValue)
        {
            return GetBooleanFromDWord(hive, RegistryView.Default, key, valueName, defaultValue);
        }

        /// <summary>
        /// Gets the boolean value corresponding to the name from the specified registry view. If the value does not exists, the default value is returned.
        ///
        /// It should be stored as the "DWord" value type in the Windows registry. If the value is not of the specified kind, the value will be converted to it from its original format.
        /// It will return true if value read is '1' and false if the value is '0' and default if any other value is read.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be read.</param>
        /// <param name="view">Registry View.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to read. Existing value will be returned. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="defaultValue">The value to return if the value is not found in any of the locations or if the existing value cannot be converted to the specified format.</param>
        /// <returns>Stored value, if it exists, <paramref name="defaultValue"/> value is returned otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="key"/> or <paramref name="valueName"/> is null/empty string.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static bool GetBooleanFromDWord(RegistryHive hive, RegistryView view, string key, string valueName, bool defaultValue)
        {
            var defaultInt = defaultValue.ToInt();
            var result = GetDWord(hive, view, key, valueName, defaultInt).ToBool();
            return result;
        }

        /// <summary>
        /// Gets the boolean value corresponding to the name from the first matching key. If the value does not exists on any of the keys, the default value is returned.
        ///
        /// It should be stored as the "String" value type in the Windows registry. If the value is not of the specified kind, the value will be converted to it from its original format.
        /// Any string except "No" (case-insensitive) will be converted to true. If, however, the value is null or empty and <paramref name="valueName"/> is not "Default", the value is defaulted.
        /// </summary>
        /// <param name="registryLocations">Registry locations to inspect for the value</param>
        /// <param name="valueName">Name of the value to read. Existing value will be returned. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="defaultValue">The value to return if the value is not found in any of the locations or if the existing value cannot be converted to the specified format.</param>
        /// <returns>Stored value, if it exists, <paramref name="defaultValue"/> value is returned otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="valueName"/> is null.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static bool GetBooleanFromString(IEnumerable<RegistryLocation> registryLocations, string valueName, bool defaultValue)
        {
            foreach (var registryLocation in registryLocations)
            {
                if (ValueExists(registryLocation, valueName))
                {
                    return GetBooleanFromString(registryLocation, valueName, defaultValue);
                }
            }

            return defaultValue;
        }

        public static bool GetBooleanFromString(RegistryLocation registryLocation, string valueName, bool defaultValue)
        {
            return GetBooleanFromString(registryLocation.Hive, registryLocation.View, registryLocation.Key, valueName, defaultValue);
        }

        /// <summary>
        /// Gets the boolean value corresponding to the name. If the value does not exists, the default value is returned.
        ///
        /// It should be stored as the "String" value type in the Windows registry. If the value is not of the specified kind, the value will be converted to it from its original format.
        /// Any string except "No" (case-insensitive) will be converted to true. If, however, the value is null or empty and <paramref name="valueName"/> is not "Default", the value is defaulted.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be read.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to read. Existing value will be returned. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="defaultValue">The value to return if the value is not found in any of the locations or if the existing value cannot be converted to the specified format.</param>
        /// <returns>Stored value, if it exists, <paramref name="defaultValue"/> value is returned otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="key"/> or <paramref name="valueName"/> is null/empty string.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static bool GetBooleanFromString(RegistryHive hive, string key, string valueName, bool defaultValue)
        {
            return GetBooleanFromString(hive, RegistryView.Default, key, valueName, defaultValue);
        }

        /// <summary>
        /// Gets the boolean value corresponding to the name from the specified registry view. If the value does not exists, the default value is returned.
        ///
        /// It should be stored as the "String" value type in the Windows registry. If the value is not of the specified kind, the value will be converted to it from its original format.
        /// Any string except "No" (case-insensitive) will be converted to true. If, however, the value is null or empty and <paramref name="valueName"/> is not "Default", the value is defaulted.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be read.</param>
        /// <param name="view">Registry View.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to read. Existing value will be returned. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="defaultValue">The value to return if the value is not found in any of the locations or if the existing value cannot be converted to the specified format.</param>
        /// <returns>Stored value, if it exists, <paramref name="defaultValue"/> value is returned otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="key"/> or <paramref name="valueName"/> is null/empty string.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static bool GetBooleanFromString(RegistryHive hive, RegistryView view, string key, string valueName, bool defaultValue)
        {
            var defaultString = defaultValue.ToBoolString();
            var result = GetString(hive, view, key, valueName, defaultString).ToBool(defaultValue);
            return result;
        }

        /// <summary>
        /// Gets the string value corresponding to the name from the first matching key. If the value does not exists on any of the keys, the default value is returned.
        /// </summary>
        /// <param name="registryLocations">Registry locations to inspect for the value</param>
        /// <param name="valueName">Name of the value to read. Existing value will be returned. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="defaultValue">The value to return if the value is not found in any of the locations or if the existing value cannot be converted to the specified format.</param>
        /// <returns>Stored value, if it exists, <paramref name="defaultValue"/> value is returned otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="valueName"/> is null.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static string GetString(IEnumerable<RegistryLocation> registryLocations, string valueName, string defaultValue)
        {
            return GetString(registryLocations, valueName, defaultValue, RegistryValueOptions.None);
        }

        /// <summary>
        /// Gets the string value corresponding to the name from the first matching key. If the value does not exists on any of the keys, the default value is returned.
        /// </summary>
        /// <param name="registryLocations">Registry locations to inspect for the value</param>
        /// <param name="valueName">Name of the value to read. Existing value will be returned. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="defaultValue">The value to return if the value is not found in any of the locations or if the existing value cannot be converted to the specified format.</param>
        /// <param name="options">Value read options</param>
        /// <returns>Stored value, if it exists, <paramref name="defaultValue"/> value is returned otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="valueName"/> is null.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static string GetString(IEnumerable<RegistryLocation> registryLocations, string valueName, string defaultValue, RegistryValueOptions options)
        {
            foreach (var registryLocation in registryLocations)
            {
                if (ValueExists(registryLocation, valueName))
                {
                    return GetString(registryLocation, valueName, defaultValue, options);
                }
            }

            return defaultValue;
        }

        public static string GetString(RegistryLocation registryLocation, string valueName, string defaultValue)
        {
            return GetString(registryLocation.Hive, registryLocation.View, registryLocation.Key, valueName, defaultValue);
        }

        public static string GetString(RegistryLocation registryLocation, string valueName, string defaultValue, RegistryValueOptions options)
        {
            return GetString(registryLocation.Hive, registryLocation.View, registryLocation.Key, valueName, defaultValue, options);
        }
        /// <summary>
        /// Gets the sting value corresponding to the name. If the value does not exists, the default value is returned.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be read.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to read. Existing value will be returned. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="defaultValue">The value to return if the value is not found or if the existing value cannot be converted to the specified format.</param>
        /// <returns>Stored value, if it exists, <paramref name="defaultValue"/> value is returned otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="key"/> or <paramref name="valueName"/> is null/empty string.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static string GetString(RegistryHive hive, string key, string valueName, string defaultValue)
        {
            return GetString(hive, RegistryView.Default, key, valueName, defaultValue);
        }

        public static string GetString(RegistryHive hive, string key, string valueName, string defaultValue, RegistryValueOptions options)
        {
            return GetString(hive, RegistryView.Default, key, valueName, defaultValue, options);
        }
        /// <summary>
        /// Gets the interpreted sting value corresponding to the name from the specified registry view. If the value does not exists, the default value is returned.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be read.</param>
        /// <param name="view">Registry view</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to read. Existing value will be returned. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="defaultValue">The value to return if the value is not found or if the existing value cannot be converted to the specified format.</param>
        /// <returns>Stored value, if it exists, <paramref name="defaultValue"/> value is returned otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="key"/> or <paramref name="valueName"/> is null/empty string.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static string GetString(RegistryHive hive, RegistryView view, string key, string valueName, string defaultValue)
        {
            return GetString(hive, view, key, valueName, defaultValue, RegistryValueOptions.None);
        }

        /// <summary>
        /// Gets the interpreted sting value corresponding to the name from the specified registry view. If the value does not exists, the default value is returned.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be read.</param>
        /// <param name="view">Registry view</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to read. Existing value will be returned. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="defaultValue">The value to return if the value is not found or if the existing value cannot be converted to the specified format.</param>
        /// <param name="options">Value read options</param>
        /// <returns>Stored value, if it exists, <paramref name="defaultValue"/> value is returned otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="key"/> or <paramref name="valueName"/> is null/empty string.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static string GetString(RegistryHive hive, RegistryView view, string key, string valueName, string defaultValue, RegistryValueOptions options)
        {
            var result = defaultValue;
            try
            {
                result = (string)GetObject(hive, view, key, valueName, defaultValue, options);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, CombineKey(hive.ToString(), new string[] { key, valueName }));
            }
            return result;
        }

        /// <summary>
        /// Gets the multi-string string value corresponding to the name from the first matching key. If the value does not exists on any of the keys, the default value is returned.
        /// </summary>
        /// <param name="registryLocations">Registry locations to inspect for the value</param>
        /// <param name="valueName">Name of the value to read. Existing value will be returned. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="defaultValue">The value to return if the value is not found in any of the locations or if the existing value cannot be converted to the specified format.</param>
        /// <returns>Stored value, if it exists, <paramref name="defaultValue"/> value is returned otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="valueName"/> is null.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static string[] GetMultiString(IEnumerable<RegistryLocation> registryLocations, string valueName, string[] defaultValue)
        {
            foreach (var registryLocation in registryLocations)
            {
                if (ValueExists(registryLocation, valueName))
                {
                    return GetMultiString(registryLocation, valueName, defaultValue);
                }
            }

            return defaultValue;
        }

        public static string[] GetMultiString(RegistryLocation registryLocation, string valueName, string[] defaultValue)
        {
            return GetMultiString(registryLocation.Hive, registryLocation.View, registryLocation.Key, valueName, defaultValue);
        }

        /// <summary>
        /// Gets the multi-string value corresponding to the name. If the value does not exists, the default value is returned.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be read.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to read. Existing value will be returned. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="defaultValue">The value to return if the value is not found or if the existing value cannot be converted to the specified format.</param>
        /// <returns>Stored value, if it exists, <paramref name="defaultValue"/> value is returned otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="key"/> or <paramref name="valueName"/> is null/empty string.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static string[] GetMultiString(RegistryHive hive, string key, string valueName, string[] defaultValue)
        {
            return GetMultiString(hive, RegistryView.Default, key, valueName, defaultValue);
        }
        /// <summary>
        /// Gets the multi-string value corresponding to the name from the specified registry view. If the value does not exists, the default value is returned.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be read.</param>
        /// <param name="view">Registry view.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to read. Existing value will be returned. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="defaultValue">The value to return if the value is not found or if the existing value cannot be converted to the specified format.</param>
        /// <returns>Stored value, if it exists, <paramref name="defaultValue"/> value is returned otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="key"/> or <paramref name="valueName"/> is null/empty string.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static string[] GetMultiString(RegistryHive hive, RegistryView view, string key, string valueName, string[] defaultValue)
        {
            var result = defaultValue;
            try
            {
                result = (string[])GetObject(hive, view, key, valueName, defaultValue);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return result;
        }

        /// <summary>
        /// Gets the binary value corresponding to the name from the first matching key. If the value does not exists on any of the keys, the default value is returned.
        /// </summary>
        /// <param name="registryLocations">Registry locations to inspect for the value</param>
        /// <param name="valueName">Name of the value to read. Existing value will be returned. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="defaultValue">The value to return if the value is not found in any of the locations or if the existing value cannot be converted to the specified format.</param>
        /// <returns>Stored value, if it exists, <paramref name="defaultValue"/> value is returned otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="valueName"/> is null.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static byte[] GetBinary(IEnumerable<RegistryLocation> registryLocations, string valueName, byte[] defaultValue)
        {
            foreach (var registryLocation in registryLocations)
            {
                if (ValueExists(registryLocation, valueName))
                {
                    return GetBinary(registryLocation, valueName, defaultValue);
                }
            }

            return defaultValue;
        }

        public static byte[] GetBinary(RegistryLocation registryLocation, string valueName, byte[] defaultValue)
        {
            return GetBinary(registryLocation.Hive, registryLocation.View, registryLocation.Key, valueName, defaultValue);
        }

        /// <summary>
        /// Gets the binary value corresponding to the name. If the value does not exists, the default value is returned.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be read.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to read. Existing value will be returned. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="defaultValue">The value to return if the value is not found or if the existing value cannot be converted to the specified format.</param>
        /// <returns>Stored value, if it exists, <paramref name="defaultValue"/> value is returned otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="key"/> or <paramref name="valueName"/> is null/empty string.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static byte[] GetBinary(RegistryHive hive, string key, string valueName, byte[] defaultValue)
        {
            return GetBinary(hive, RegistryView.Default, key, valueName, defaultValue);
        }
        /// <summary>
        /// Gets the binary value corresponding to the name from the specific registry view. If the value does not exists, the default value is returned.
        /// </summary>
        /// <param name="hive">Registry hive where the value will be read.</param>
        /// <param name="view">Registry view.</param>
        /// <param name="key">Registry key name where the value will be written.</param>
        /// <param name="valueName">Name of the value to read. Existing value will be returned. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="defaultValue">The value to return if the value is not found or if the existing value cannot be converted to the specified format.</param>
        /// <returns>Stored value, if it exists, <paramref name="defaultValue"/> value is returned otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="key"/> or <paramref name="valueName"/> is null/empty string.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static byte[] GetBinary(RegistryHive hive, RegistryView view, string key, string valueName, byte[] defaultValue)
        {
            var result = defaultValue;
            try
            {
                result = (byte[])GetObject(hive, view, key, valueName, defaultValue);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return result;
        }
        #endregion

        #region Key Query Methods

        /// <summary>
        /// Determines if a value exists in the registry.
        /// </summary>
        /// <param name="registryLocation"><see cref="RegistryLocation"/> to check for the existence</param>
        /// <param name="valueName">Name of the value to check the existence of.</param>
        /// <returns>True if the value exists, false otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="registryLocation"/> or <paramref name="valueName"/> is null/empty string..</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static bool ValueExists(RegistryLocation registryLocation, string valueName)
        {
            return ValueExists(registryLocation.Hive, registryLocation.View, registryLocation.Key, valueName);
        }

        /// <summary>
        /// Determines if a value exists in the registry.
        /// </summary>
        /// <param name="hive">Hive in the Windows Registry</param>
        /// <param name="key">Registry key name to search for the value</param>
        /// <param name="value">Name of the value to check the existence of.</param>
        /// <returns>True if the value exists, false otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="key"/> or <paramref name="value"/> is null/empty.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static bool ValueExists(RegistryHive hive, string key, string value)
        {
            return ValueExists(hive, RegistryView.Default, key, value);
        }

        /// <summary>
        /// Determines if a value exists in the registry.
        /// </summary>
        /// <param name="hive">Hive in the Windows Registry</param>
        /// <param name="view">Registry View</param>
        /// <param name="key">Registry key name to search for the value</param>
        /// <param name="valueName">Name of the value to check the existence of.</param>
        /// <returns>True if the value exists, false otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="key"/> or <paramref name="valueName"/> is null/empty.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static bool ValueExists(RegistryHive hive, RegistryView view, string key, string valueName)
        {
            var result = false;
            RegistryKey regKey = null;
            try
            {
                if (OpenRegKey(hive, view, key, false, out regKey) == Result.OKResult)
                {
                    if (regKey.GetValue(valueName) != null)
                        result = true;
                }
            }
            catch (Exception ex)
            {
                var uniqueID = ConstructUniqueID(hive, view, key);
                ExceptionHandler.HandleException(ex, "Failed to check the existence of value '{1}' in key. UniqueID: '{0}'", uniqueID, valueName);
            }
            finally
            {
                CloseRegistryKey(ref regKey);
            }
            return result;
        }

        /// <summary>
        /// Determines if a key exists in the registry.
        /// </summary>
        /// <param name="hive">Hive in the Windows Registry</param>
        /// <param name="key">Registry key name to search for the value</param>
        /// <returns>True if the key exists, false otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="key"/> is null/empty string.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static bool KeyExists(RegistryHive hive, string key)
        {
            return KeyExists(hive, RegistryView.Default, key);
        }

        /// <summary>
        /// Determines if a key exists in the registry.
        /// </summary>
        /// <param name="registryLocation"><see cref="RegistryLocation"/> to check for the existence</param>
        /// <returns>True if the key exists, false otherwise.</returns>
        public static bool KeyExists(RegistryLocation registryLocation)
        {
            return KeyExists(registryLocation.Hive, registryLocation.View, registryLocation.Key);
        }

        /// <summary>
        /// Determines if a sub key of the specified key exists in the registry.
        /// </summary>
        /// <param name="registryLocation"><see cref="RegistryLocation"/> that contains the sub key</param>
        /// <param name="subkeyName">Name of the sub key name to check for existence</param>
        /// <returns>True if the sub key exists, false otherwise.</returns>
        public static bool SubkeyExists(RegistryLocation registryLocation, string subkeyName)
        {
            return KeyExists(registryLocation.Hive, registryLocation.View, CombineKey(registryLocation.Key, subkeyName));
        }

        /// <summary>
        /// Determines if a key exists in the registry.
        /// </summary>
        /// <param name="hive">Hive in the Windows Registry</param>
        /// <param name="view">Registry View in which the registry value will be.</param>
        /// <param name="key">Registry key name to search for the value</param>
        /// <returns>True if the key exists, false otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="key"/> is null/empty string.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static bool KeyExists(RegistryHive hive, RegistryView view, string key)
        {
            var result = false;
            RegistryKey regKey = null;
            try
            {
                if (OpenRegKey(hive, view, key, false, out regKey) == Result.OKResult)
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                var uniqueID = ConstructUniqueID(hive, view, key);
                ExceptionHandler.HandleException(ex, "Failed to check the existence of sub key. UniqueID: '{0}'", uniqueID);
            }
            finally
            {
                CloseRegistryKey(ref regKey);
            }
            return result;
        }

        #endregion

        #region Key Manipulation Methods

        /// <summary>
        /// Creates the specified key in the registry.
        /// </summary>
        /// <param name="registryLocation">Location for the key to create.</param>
        /// <param name="createVolatile">Specifies if the target key should be a volatile key.</param>
        /// <returns>True if the key were created, false otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="registryLocation"/> is null/empty string.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static bool CreateKey(RegistryLocation registryLocation, bool createVolatile = false)
        {
            return CreateKey(registryLocation.Hive, registryLocation.View, registryLocation.Key, createVolatile);
        }
        /// <summary>
        /// Creates the specified key in the registry.
        /// </summary>
        /// <param name="hive">Registry hive in which to create the key.</param>
        /// <param name="key">Name of the key to create.</param>
        /// <param name="createVolatile">Specifies if the target key should be a volatile key.</param>
        /// <returns>True if the key were created, false otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="hive"/> or<paramref name="key"/> is null/empty string.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static bool CreateKey(RegistryHive hive, string key, bool createVolatile = false)
        {
            return CreateKey(hive, RegistryView.Default, key, createVolatile);
        }

        /// <summary>
        /// Creates the specified key in the registry.
        /// </summary>
        /// <param name="hive">Registry hive in which to create the key.</param>
        /// <param name="view">Registry view of the registry.</param>
        /// <param name="key">Name of the key to create.</param>
        /// <param name="createVolatile">Specifies if the target key should be a volatile key.</param>
        /// <returns>True if the key were created, false otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="hive"/> or<paramref name="key"/> is null/empty string.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static bool CreateKey(RegistryHive hive, RegistryView view, string key, bool createVolatile = false)
        {
            var result = false;
            RegistryKey regKey = null;
            try
            {
                if (OpenRegKey(hive, view, key, true, out regKey, createVolatile) == Result.OKResult)
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                var uniqueID = ConstructUniqueID(hive, view, key);
                ExceptionHandler.HandleException(ex, "Failed to create the sub key. UniqueID: '{0}'", uniqueID);
            }
            finally
            {
                CloseRegistryKey(ref regKey);
            }
            return result;
        }

        /// <summary>
        /// Deletes the specific key and its contents from the registry. It also deletes all the keys and the values stored in its sub keys.
        /// </summary>
        /// <param name="hive">Registry hive from where the key should be deleted.</param>
        /// <param name="key">Key to delete.</param>
        /// <param name="excludeKeys">List of full key names for a NEW or an EXISTING key to exclude from deletion. If null, then nothing is excluded.</param>
        /// <returns>OKResult if the deleting succeeded, FailedResult otherwise.</returns>
        /// <exception cref="ArgumentNullException">If the <paramref name="key"/> or is null/empty string.</exception>
        /// <remarks>It will use local(default) value for values that are missing.</remarks>
        public static Result DeleteKey(RegistryHive hive, string key, IEnumerable<string> excludeKeys = null)
        {
            return DeleteKey(hive, RegistryView.Default, key, excludeKeys);
        }

        /// <summary>
        /// Deletes the specific key and its contents from the registry. It also deletes all the keys and the values stored in its sub keys.
        /// </summary>
        /// <param name="registryLocation">Location of the key to delete.</param>
        /// <param name="excludeKeys">List of full key names for a NEW or an EXISTING key to exclude from deletion. If null, then nothing is excluded.</param>
        /// <returns>OKResult if the deleting succeeded, FailedResult otherwise.</returns>
        /// <exception cref="ArgumentNullException">If the <paramref name="registryLocation"/> is null/empty string.</exception>
        /// <remarks>It will use local(default) value for values that are missing.</remarks>
        public static Result DeleteKey(RegistryLocation registryLocation, IEnumerable<string> excludeKeys = null)
        {
            return DeleteKey(registryLocation.Hive, registryLocation.View, registryLocation.Key, excludeKeys);
        }

        /// <summary>
        /// Deletes the specific key and its contents from the registry. It also deletes all the keys and the values stored in its sub keys.
        /// </summary>
        /// <param name="hive">Registry hive from where the key should be deleted.</param>
        /// <param name="view">Registry view in which in the key to be deleted.</param>
        /// <param name="key">Key to delete.</param>
        /// <param name="excludeKeys">List of full key names for a NEW or an EXISTING key to exclude from deletion. If null, then nothing is excluded.</param>
        /// <returns>OKResult if the deleting succeeded, FailedResult otherwise.</returns>
        /// <exception cref="ArgumentNullException">If the <paramref name="key"/> or is null/empty string.</exception>
        /// <remarks>It will use local(default) value for values that are missing.</remarks>
        public static Result DeleteKey(RegistryHive hive, RegistryView view, string key, IEnumerable<string> excludeKeys = null)
        {
            var excludeKeysLowerCase = excludeKeys == null ? null : excludeKeys.Select(s => s.ToLowerInvariant()).ToList();
            bool success;
            return DeleteKeyPrivate(hive, view, key, excludeKeysLowerCase, out success);
        }

        private static Result DeleteKeyPrivate(RegistryHive hive, RegistryView view, string key, List<string> excludeKeysLowerCase, out bool deleted)
        {
            Result hResult = default(FailedResult);
            deleted = false;
            if (excludeKeysLowerCase == null || excludeKeysLowerCase.Count == 0)
            {
                RegistryKey hiveKey = null;
                try
                {
                    hiveKey = GetHiveRegKey(hive, view);
                    hiveKey.DeleteSubKeyTree(key, false);
                    deleted = true;
                    hResult = Result.OKResult;
                }
                catch (Exception ex)
                {
                    var uniqueID = ConstructUniqueID(hive, view, key);
                    hResult = new FailedResult(ex, "Failed to check existence of key '{0}'", uniqueID);
                    ExceptionHandler.HandleException(ex, "Failed to delete includes deleting all the sub-keys of the key. '{0}'", uniqueID);
                }
                finally
                {
                    CloseRegistryKey(ref hiveKey);
                }
                return hResult;
            }

            string keyLower = key.ToLowerInvariant();
            if (excludeKeysLowerCase.Any(s => string.Equals(keyLower, s)))
            {
                return Result.OKResult;
            }
            
            try
            {
                var subKeys = GetSubKeyNames(hive, view, key);
                if (subKeys.Count == 0)
                {
                    return DeleteKeyPrivate(hive, view, key, null, out deleted);
                }

                var deletionResults = new List<Result>();
                var allChildrenCouldBeDeleted = true;
                foreach (var subKey in subKeys)
                {
                    var subKeyRegPath = CombineKey(key, subKey);
                    bool subKeyDeleted;
                    deletionResults.Add(DeleteKeyPrivate(hive, view, subKeyRegPath, excludeKeysLowerCase, out subKeyDeleted));
                    allChildrenCouldBeDeleted &= subKeyDeleted;
                }
                hResult = deletionResults.Where(r => r.IsFailed).FirstOrDefault() ?? Result.OKResult;
                if (!hResult)
                {
                    return hResult;
                }
                if (allChildrenCouldBeDeleted)
                {
                    return DeleteKeyPrivate(hive, view, key, null, out deleted);
                }
                // Some sub keys were kept, so the key itself stays and only its values are deleted
                hResult = GetValueNames(hive, view, key).Select(valueName => DeleteValue(hive, view, key, valueName)).ToList().Where(r => r.IsFailed).FirstOrDefault() ?? Result.OKResult;
            }
            catch (Exception ex)
            {
                var uniqueID = ConstructUniqueID(hive, view, key);
                hResult = new FailedResult(ex, "Failed to check existence of key '{0}'", uniqueID);
                ExceptionHandler.HandleException(ex, "Failed to delete includes deleting all the sub-keys of the key. '{0}'", uniqueID);
            }
            return hResult;
        }

        /// <summary>
        /// Deletes a value from the registry.
        /// </summary>
        /// <param name="hive">Registry hive from where the key should be deleted.</param>
        /// <param name="key">Key name that contains the value</param>
        /// <param name="valueName">Name of the value to delete.</param>
        /// <returns>Result of the value deletion operation.</returns>
        /// <exception cref="ArgumentNullException">If the <paramref name="key"/> or <paramref name="valueName"/> is null/empty string.</exception>
        public static Result DeleteValue(RegistryHive hive, string key, string valueName)
        {
            return DeleteValue(hive, RegistryView.Default, key, valueName);
        }

        /// <summary>
        /// Deletes a value from the registry.
        /// </summary>
        /// <param name="registryLocation">Location of the key to delete.</param>
        /// <param name="valueName">Name of the value to delete.</param>
        /// <returns>Result of the value deletion operation.</returns>
        /// <exception cref="ArgumentNullException">If the <paramref name="registryLocation"/> or <paramref name="valueName"/> is null/empty string.</exception>
        public static Result DeleteValue(RegistryLocation registryLocation, string valueName)
        {
            return DeleteValue(registryLocation.Hive, registryLocation.View, registryLocation.Key, valueName);
        }

        /// <summary>
        /// Deletes a value from the registry.
        /// </summary>
        /// <param name="hive">Registry hive from where the key should be deleted.</param>
        /// <param name="view">Registry view in which in the key will reside.</param>
        /// <param name="key">Key name that contains the value</param>
        /// <param name="valueName">Name of the value to delete.</param>
        /// <returns>Result of the value deletion operation.</returns>
        /// <exception cref="ArgumentNullException">If the <paramref name="key"/> or <paramref name="valueName"/> is null/empty string.</exception>
        public static Result DeleteValue(RegistryHive hive, RegistryView view, string key, string valueName)
        {
            Result hResult;
            RegistryKey regKey = null;
            try
            {
                if (ValueExists(hive, view, key, valueName))
                {
                    hResult = OpenRegKey(hive, view, key, false, true, out regKey);
                    if (hResult)
                    {
                        regKey.DeleteValue(valueName);
                    }
                }
                else
                {
                    hResult = Result.OKResult;
                }
            }
            catch (Exception ex)
            {
                var uniqueID = ConstructUniqueID(hive, view, key);
                hResult = new FailedResult(ex, "Failed to the delete value. Key '{0}' Value: '{1}'", uniqueID, valueName);
                ExceptionHandler.HandleException(ex, "Failed to the delete value. Key '{0}' Value: '{1}'", uniqueID, valueName);
            }
            finally
            {
                CloseRegistryKey(ref regKey);
            }
            return hResult;
        }

        #endregion

        #region Get/Set Object Methods

        /// <summary>
        /// Gets the value stored for the specific registry value as object.
        /// </summary>
        /// <param name="registryLocation">Registry location from where to read the value.</param>
        /// <param name="valueName">Name of the registry value to read. Existing value will be returned. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="defaultValue">The value to return if the value is not found or if the existing value cannot be converted to the specified format.</param>
        /// <returns>Stored value, if it exists, <paramref name="defaultValue"/> value is returned otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="registryLocation"/> or <paramref name="valueName"/> is null/empty string.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static object GetObject(RegistryLocation registryLocation, string valueName, object defaultValue)
        {
            return GetObject(registryLocation.Hive, registryLocation.View, registryLocation.Key, valueName, defaultValue);
        }

        public static object GetObject(RegistryLocation registryLocation, string valueName, object defaultValue, out RegistryValueKind valueKind)
        {
            return GetObject(registryLocation.Hive, registryLocation.View, registryLocation.Key, valueName, defaultValue, RegistryValueOptions.None, out valueKind);
        }

        public static object GetObject(RegistryLocation registryLocation, string valueName, object defaultValue, RegistryValueOptions options, out RegistryValueKind valueKind)
        {
            return GetObject(registryLocation.Hive, registryLocation.View, registryLocation.Key, valueName, defaultValue, options, out valueKind);
        }

        /// <summary>
        /// Gets the value stored for the specific registry value as object.
        /// </summary>
        /// <param name="registryLocations">Registry locations to inspect for the value</param>
        /// <param name="valueName">Name of the registry value to read. Existing value will be returned. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="defaultValue">The value to return if the value is not found or if the existing value cannot be converted to the specified format.</param>
        /// <returns>Stored value, if it exists, <paramref name="defaultValue"/> value is returned otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="valueName"/> is null/empty string.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static object GetObject(IEnumerable<RegistryLocation> registryLocations, string valueName, object defaultValue)
        {
            foreach (var registryLocation in registryLocations)
            {
                if (ValueExists(registryLocation, valueName))
                {
                    return GetObject(registryLocation, valueName, defaultValue);
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets the value stored for the specific registry value as object.
        /// </summary>
        /// <param name="hive">Registry hive from where to read the value.</param>
        /// <param name="key">Registry key name from where to read the value.</param>
        /// <param name="valueName">Name of the registry value to read. Existing value will be returned. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="defaultValue">The value to return if the value is not found or if the existing value cannot be converted to the specified format.</param>
        /// <returns>Stored value, if it exists, <paramref name="defaultValue"/> value is returned otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="key"/> or <paramref name="valueName"/> is null/empty string.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static object GetObject(RegistryHive hive, string key, string valueName, object defaultValue)
        {
            return GetObject(hive, RegistryView.Default, key, valueName, defaultValue);
        }

        public static object GetObject(RegistryHive hive, string key, string valueName, object defaultValue, RegistryValueOptions options)
        {
            return GetObject(hive, RegistryView.Default, key, valueName, defaultValue, options);
        }

        /// <summary>
        /// Gets the value stored for the specific registry value as object in the specified registry view.
        /// </summary>
        /// <param name="hive">Registry hive from where to read the value.</param>
        /// <param name="view">Registry view.</param>
        /// <param name="key">Registry key name from where to read the value.</param>
        /// <param name="valueName">Name of the registry value to read. Existing value will be returned. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="defaultValue">The value to return if the value is not found or if the existing value cannot be converted to the specified format.</param>
        /// <returns>Stored value, if it exists, <paramref name="defaultValue"/> value is returned otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="key"/> or <paramref name="valueName"/> is null/empty string.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static object GetObject(RegistryHive hive, RegistryView view, string key, string valueName, object defaultValue)
        {
            return GetObject(hive, view, key, valueName, defaultValue, RegistryValueOptions.None);
        }

        /// <summary>
        /// Gets the value stored for the specific registry value as object in the specified registry view.
        /// </summary>
        /// <param name="hive">Registry hive from where to read the value.</param>
        /// <param name="view">Registry view.</param>
        /// <param name="key">Registry key name from where to read the value.</param>
        /// <param name="valueName">Name of the registry value to read. Existing value will be returned. Do not use the (Default) Key here, instead use empty string.
        /// </param>
        /// <param name="defaultValue">The value to return if the value is not found or if the existing value cannot be converted to the specified format.</param>
        /// <param name="options">Value read options</param>
        /// <returns>Stored value, if it exists, <paramref name="defaultValue"/> value is returned otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="key"/> or <paramref name="valueName"/> is null/empty string.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static object GetObject(RegistryHive hive, RegistryView view, string key, string valueName, object defaultValue, RegistryValueOptions options)
        {
            RegistryKey regKey = null;
            var result = defaultValue;
            try
            {
                if (OpenRegKey(hive, view, key, false, out regKey) == Result.OKResult)
                {
                    var tmpResult = regKey.GetValue(valueName, defaultValue, options);
                    if (tmpResult != null)
                    {
                        result = tmpResult;
                    }
                }
            }
            catch (Exception ex)
            {
                var uniqueID = ConstructUniqueID(hive, view, key);
                ExceptionHandler.HandleException(ex, "Failed to read value from key. Key '{0}' Value: '{1}'", uniqueID, valueName);
            }
            finally
            {
                CloseRegistryKey(ref regKey);
            }
            return result;
        }

        /// <summary>
        /// Gets the value stored for the specific registry value as object in the specified registry view.
        /// </summary>
        /// <param name="hive">Registry hive from where to read the value.</param>
        /// <param name="view">Registry view.</param>
        /// <param name="key">Registry key name from where to read the value.</param>
        /// <param name="valueName">Name of the registry value to read. Existing value will be returned. Do not use the (Default) Key here, instead use empty string.
        /// </param>
        /// <param name="defaultValue">The value to return if the value is not found or if the existing value cannot be converted to the specified format.</param>
        /// <param name="options">Value read options</param>
        /// <param name="valueKind">The value kind of the data read for the registry value.</param>
        /// <returns>Stored value, if it exists, <paramref name="defaultValue"/> value is returned otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="key"/> or <paramref name="valueName"/> is null/empty string.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exceptions are caught and converted to ExceptionCaughtResult.</exception>
        public static object GetObject(RegistryHive hive, RegistryView view, string key, string valueName, object defaultValue, RegistryValueOptions options,
            out RegistryValueKind valueKind)
        {
            RegistryKey regKey = null;
            var result = defaultValue;
            valueKind = RegistryValueKind.Unknown;
            try
            {
                if (OpenRegKey(hive, view, key, false, out regKey) == Result.OKResult)
                {
                    var tmpResult = regKey.GetValue(valueName, defaultValue, options);
                    if (tmpResult != null)
                    {
                        result = tmpResult;
                        valueKind = regKey.GetValueKind(valueName);
                    }
                }
            }
            catch (Exception ex)
            {
                var uniqueID = ConstructUniqueID(hive, view, key);
                ExceptionHandler.HandleException(ex, "Failed to read value from key. Key '{0}' Value: '{1}'", uniqueID, valueName);
            }
            finally
            {
                CloseRegistryKey(ref regKey);
            }
            return result;
        }

        /// <summary>
        /// Sets the specified object as a value in the registry.
        /// </summary>
        /// <param name="registryLocation">Registry location where to write the value.</param>
        /// <param name="valueName">Name of the value to write.  Existing value will be over-written. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="value">Value to write.</param>
        /// <param name="valueKind">The type of registry data that will be used when storing <paramref name="value"/>.</param>
        /// <param name="createVolatile">Specifies if the target key should be a volatile key.</param>
        /// <returns>OKResult if the writing succeeded, FailedResult otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="registryLocation"/> or <paramref name="valueName"/> is null/empty string.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exception is caught and converted to ExceptionCaughtResult</exception>
        public static Result SetObject(RegistryLocation registryLocation, string valueName, object value, RegistryValueKind valueKind, bool createVolatile = false)
        {
            return SetRegistryObject(registryLocation.Hive, registryLocation.View, registryLocation.Key, valueName, value, valueKind, createVolatile);
        }

        /// <summary>
        /// Sets the specified object as a value in the registry.
        /// </summary>
        /// <param name="registryLocation">Registry location where to write the value.</param>
        /// <param name="valueName">Name of the value to write.  Existing value will be over-written. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="value">Value to write.</param>
        /// <param name="createVolatile">Specifies if the target key should be a volatile key.</param>
        /// <returns>OKResult if the writing succeeded, FailedResult otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="registryLocation"/> or <paramref name="valueName"/> is null/empty string.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exception is caught and converted to ExceptionCaughtResult</exception>
        public static Result SetObject(RegistryLocation registryLocation, string valueName, object value, bool createVolatile = false)
        {
            return SetRegistryObject(registryLocation.Hive, registryLocation.View, registryLocation.Key, valueName, value, RegistryValueKind.Unknown, createVolatile);
        }

        /// <summary>
        /// Sets the specified object as a value in the registry.
        /// </summary>
        /// <param name="hive">Registry hive where to create the value</param>
        /// <param name="key">Registry key where to create the value</param>
        /// <param name="valueName">Name of the value to write.  Existing value will be over-written. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="value">Value to write.</param>
        /// <param name="createVolatile">Specifies if the target key should be a volatile key.</param>
        /// <returns>OKResult if the writing succeeded, FailedResult otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="hive"/>, <paramref name="key"/> or <paramref name="valueName"/> is null/empty string.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exception is caught and converted to ExceptionCaughtResult</exception>
        public static Result SetRegistryObject(RegistryHive hive, string key, string valueName, object value, bool createVolatile = false)
        {
            return SetRegistryObject(hive, RegistryView.Default, key, valueName, value, RegistryValueKind.Unknown, createVolatile);
        }

        /// <summary>
        /// Sets the specified object as a value in the registry within the specified <paramref name="view"/>.
        /// </summary>
        /// <param name="hive">Registry hive where to create the value</param>
        /// <param name="view">Registry view to use.</param>
        /// <param name="key">Registry key where to create the value</param>
        /// <param name="valueName">Name of the value to write.  Existing value will be over-written. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="value">Value to write.</param>
        /// <param name="createVolatile">Specifies if the target key should be a volatile key.</param>
        /// <returns>OKResult if the writing succeeded, FailedResult otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="hive"/>, <paramref name="key"/> or <paramref name="valueName"/> is null/empty string.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exception is caught and converted to ExceptionCaughtResult</exception>
        public static Result SetRegistryObject(RegistryHive hive, RegistryView view, string key, string valueName, object value, bool createVolatile = false)
        {
            return SetRegistryObject(hive, view, key, valueName, value, RegistryValueKind.Unknown, createVolatile);
        }

        /// <summary>
        /// Sets the specified object as a value in the registry within the specified <paramref name="view"/>.
        /// </summary>
        /// <param name="hive">Registry hive where to create the value</param>
        /// <param name="view">Registry view to use.</param>
        /// <param name="key">Registry key where to create the value</param>
        /// <param name="valueName">Name of the value to write.  Existing value will be over-written. Do not use the (Default) Key here, instead use empty string.</param>
        /// <param name="value">Value to write.</param>
        /// <param name="valueKind">The type of registry data that will be used when storing <paramref name="value"/>.</param>
        /// <param name="createVolatile">Specifies if the target key should be a volatile key.</param>
        /// <returns>OKResult if the writing succeeded, FailedResult otherwise.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="hive"/>, <paramref name="key"/> or <paramref name="valueName"/> is null/empty string.</exception>
        /// <exception cref="ExceptionCaughtResult">Any other exception is caught and converted to ExceptionCaughtResult</exception>
        private static Result SetRegistryObject(RegistryHive hive, RegistryView view, string key, string valueName, object value, RegistryValueKind valueKind, bool createVolatile)
        {
            Result hResult = default(FailedResult);
            RegistryKey regKey = null;
            try
            {
                hResult = OpenRegKey(hive, view, key, true, out regKey, createVolatile);
                if (hResult)
                {
                    regKey.SetValue(valueName, value, valueKind);
                    hResult = Result.OKResult;
                }
            }
            catch (Exception ex)
            {
                var uniqueID = ConstructUniqueID(hive, view, key);
                hResult = new FailedResult(ex, "Failed to write value. Key: '{0}' Value: '{1}' Kind: '{2}'", uniqueID, valueName, valueKind);
                ExceptionHandler.HandleException(ex, "Failed to write value. Key: '{0}' Value: '{1}' Kind: '{2}'", uniqueID, valueName, valueKind);
            }
            finally
            {
                CloseRegistryKey(ref regKey);
            }
            return hResult;
        }

        #endregion

        #region Private Methods

        private static Result OpenRegKey(RegistryHive hive, RegistryView view, string key, bool openForWrite, out RegistryKey registryKey, bool createVolatile = false)
        {
            return OpenRegKey(hive, view, key, openForWrite, openForWrite, out registryKey, createVolatile);
        }

        private static Result OpenRegKey(RegistryHive hive, RegistryView view, string key, bool createIfNotExists, bool allowWrite, out RegistryKey registryKey, bool createVolatile = false)
        {
            registryKey = null;
            RegistryKey hiveKey = null;
            try
            {
                hiveKey = GetHiveRegKey(hive, view);
                if (hiveKey == null)
                {
                    return new FailedResult("Failed to open the registry hive.");
                }
                registryKey = createIfNotExists ? hiveKey.CreateSubKey(key, RegistryKeyPermissionCheck.Default, createVolatile ? RegistryOptions.Volatile : RegistryOptions.None) : hiveKey.OpenSubKey(key, allowWrite);
                if (registryKey != null)
                {
                    return Result.OKResult;
                }
                var uniqueID = ConstructUniqueID(hive, view, key);
                return new FailedResult("Failed to open key. Key: '{0}'", uniqueID);
            }
            finally
            {
                CloseRegistryKey(ref hiveKey);
            }
        }

        private static RegistryKey GetHiveRegKey(RegistryHive hive, RegistryView view)
        {
            RegistryKey regkey = null;
            try
            {
                regkey = RegistryKey.OpenBaseKey(hive, view);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return regkey;
        }

        private static class NativeMethods
        {
            [DllImport("advapi32.dll", CharSet = CharSet.Auto, BestFitMapping = false)]
            private static extern int RegQueryInfoKey(
                SafeRegistryHandle hKey,
                [Out] StringBuilder lpClass,
                int[] lpcbClass,
                IntPtr lpReservedMustBeZero,
                ref int lpcSubKeys,
                int[] lpcbMaxSubKeyLen,
                int[] lpcbMaxClassLen,
                ref int lpcValues,
                int[] lpcbMaxValueNameLen,
                int[] lpcbMaxValueLen,
                int[] lpcbSecurityDescriptor,
                int[] lpftLastWriteTime
                );

            public static RegKeyInfo QueryKeyInfo(Microsoft.Win32.RegistryKey key)
            {
                var subKeysCount = 0;
                var valuesCount = 0;
                var result = RegQueryInfoKey(
                    key.Handle,
                    null,
                    null,
                    IntPtr.Zero,
                    ref subKeysCount,
                    null,
                    null,
                    ref valuesCount,
                    null,
                    null,
                    null,
                    null);
                if (result != 0)
                {
                    throw new System.ComponentModel.Win32Exception(result);
                }
                return new RegKeyInfo(subKeysCount, valuesCount);
            }
        }
        #endregion
    }
}
